using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualC;

namespace GardaLin
{
    public partial class AlriTro : IDisposable
    {
        // VLC chroma FourCC codes
        private const uint FOURCC_RV24 = 0x34325652;
        private const uint FOURCC_I420 = 0x30323449;
        private const uint FOURCC_YV12 = 0x32315659;
        private const uint FOURCC_YUY2 = 0x32595559;
        private const uint FOURCC_RV16 = 0x36315652;
        private const uint FOURCC_UYVY = 0x59565955;

        protected D3DImage m_d3dImage = null;
        protected DependencyPropertyChangedEventHandler m_frontBufferAvailableChanged;
        protected uint m_pixelWidth;
        protected uint m_pixelHeight;
        protected unsafe HWND__* m_hwnd;
        protected unsafe IDirect3D9Ex* m_pD3D9;
        protected unsafe IDirect3DDevice9Ex* m_pD3D9Device;
        protected bool m_isD3DInitialized = false;
        protected bool m_areSurfacesInitialized;
        protected bool m_shouldSkipRender;
        protected readonly ReaderWriterLockSlim _dataLock;
        protected uint _mediaFourcc;
        protected int _mediaWidth;
        protected int _mediaHeight;
        protected unsafe IDirect3DSurface9* _systemMemTexture;
        protected unsafe IDirect3DSurface9* _videoMemTexture;
        protected unsafe IDirect3DSurface9* _renderTargetTexture;
        protected unsafe IVLCPlayerHolder* _playerHolder;
        protected unsafe tagVLCPlayerHolderEventSink* _playerHolderEventSink;
        protected GCHandle _onOpenVideoCallbackDNHandle;
        protected GCHandle _onWriteVideoCallbackDNHandle;
        protected GCHandle _onCloseVideoCallbackDNHandle;
        protected GCHandle _onChangedStateCallbackDNHandle;
        protected StateChangedEventHandler m_StateChangedEventHandler;
        protected GardaLinShowVideoZoomMode _zoomMode;


        #region Private Methods
        private void _cleanUp()
        {
            // Surfaces go first, before the device they were created on.
            if (m_areSurfacesInitialized == true)
            {
                this.CleanupSurfaces();
            }

            m_isD3DInitialized = false;
            CleanupD3D9();
            // The player is destroyed after all graphics resources.
            destroyVLCPlayer();
        }

        private void _finalCleanUp()
        {
            if (m_areSurfacesInitialized == true)
            {
                this.CleanupSurfaces();
            }

            m_isD3DInitialized = false;
            CleanupD3D9();
            destroyVLCPlayer();
        }

        #endregion Private Methods

        #region Callbacks

        /// <summary>
        /// Go to this function when VLC append a video
        /// </summary>
        /// <param name="mediaWidth">Video width</param>
        /// <param name="mediaHeight">Video height</param>
        /// <param name="mediaFourcc">FourCC in VLC</param>
        public void onOpenVideo(int mediaWidth, int mediaHeight, uint mediaFourcc)
        {
            // Width, height and FourCC change under one write lock, so a reader holding the read
            // lock never sees a mix of old and new values.
            this._dataLock.EnterWriteLock();

            this._mediaWidth = mediaWidth;
            this._mediaHeight = mediaHeight;
            this._mediaFourcc = mediaFourcc;

            this._dataLock.ExitWriteLock();
        }

        /// <summary>
        /// Go to this function when VLC close a video
        /// </summary>
        public void onCloseVideo()
        {
            this._dataLock.EnterWriteLock();

            // Only the size is reset. The FourCC keeps its last value, and a zero width or height
            // means no video is open.
            this._mediaWidth = 0;
            this._mediaHeight = 0;

            this._dataLock.ExitWriteLock();
        }

        /// <summary>
        /// Go to this function when VLC changed
        /// </summary>
        public void onChangedState(Int32 state)
        {
            m_StateChangedEventHandler(state);
        }

        #endregion

        #region Direct3D9 Stuff

        public void CleanupD3D()
        {
            if (m_areSurfacesInitialized == true)
            {
                this.CleanupSurfaces();
            }

            m_isD3DInitialized = false;
            CleanupD3D9();
        }

        public int InitD3D()
        {
            int hr = 0;

            // Once initialized, further calls return 0 without touching the device.
            if (m_isD3DInitialized == false)
            {
                hr = this.InitD3D9();

                // A non-negative HRESULT is success. On failure the partial state is torn down so
                // a later call can try again.
                if (hr >= 0)
                {
                    m_isD3DInitialized = true;
                }
                else
                {
                    if (m_areSurfacesInitialized == true)
                    {
                        this.CleanupSurfaces();
                    }

                    m_isD3DInitialized = false;
                    CleanupD3D9();
                }
            }
            return hr;
        }

        public _D3DFORMAT getTextureFormat(uint mediaFourcc)
        {
            switch (mediaFourcc)
            {
                case FOURCC_RV24:
                    return _D3DFORMAT.D3DFMT_R8G8B8;
                case FOURCC_I420:
                    // I420 has no Direct3D 9 format of its own, so it gets a YV12 surface. Both
                    // are planar 4:2:0 with the same plane sizes and differ only in the order of
                    // the U and V planes.
                    return (_D3DFORMAT)FOURCC_YV12;
                case FOURCC_YV12:
                    return (_D3DFORMAT)FOURCC_YV12;
                case FOURCC_YUY2:
                    return _D3DFORMAT.D3DFMT_YUY2;
                case FOURCC_RV16:
                    return _D3DFORMAT.D3DFMT_R5G6B5;
                case FOURCC_UYVY:
                    return _D3DFORMAT.D3DFMT_UYVY;
                default:
                    // Any FourCC not listed above, including zero, falls back to a 32-bit ARGB
                    // surface.
                    return _D3DFORMAT.D3DFMT_A8R8G8B8;
            }
        }

        #endregion Direct3D9 Stuff

        #region D3DImage Helpers

        public unsafe void QueueHelper(tagRECT* rect)
        {
            // The && chain stops early, so Initialize() is only called while rendering is enabled
            // and an image is attached. A zero pixel size skips the frame entirely.
            if ((!m_shouldSkipRender) && (m_d3dImage != null) && (Initialize()) && (m_pixelWidth != 0) && (m_pixelHeight != 0))
            {
                // D3DImage requires SetBackBuffer and AddDirtyRect to run between Lock and Unlock.
                m_d3dImage.Lock();

                Int32Rect dirtyRect;

                IntPtr pSurface = RenderVideoTexture(rect);

                m_d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, pSurface);

                // Repeatedly calling SetBackBuffer with the same IDirect3DSurface9 seems to cause problems
                // with presentation. The IDirect3DSurface9 needs to be different in order for D3DImage to know
                // that it has changed and that it needs to use it for presenting.
                // Usually in the case of double-buffering you might have two IDirect3DSurface9 that you flip
                // between using for the back-buffer.
                // In some cases (such as very simple scenes) you don't actually need to re-render every frame --
                // you just need to make sure that you keep calling AddDirtyRect on the D3DImage so that it
                // knows to re-present the last surface that you gave it (that is marked dirty).
                // But if you are re-rendering then you need to make sure to give it different surfaces if you
                // want it to re-read their content.

                if ((m_d3dImage.PixelWidth != 0) && (m_d3dImage.PixelHeight != 0))
                {
                    // Marks the whole image dirty, e.g. 1920x1080 gives (0, 0, 1920, 1080). The
                    // check above skips this while the image has no size yet.
                    dirtyRect = new Int32Rect(0, 0, m_d3dImage.PixelWidth, m_d3dImage.PixelHeight); // the whole image
                    m_d3dImage.AddDirtyRect(dirtyRect);
                }

                m_d3dImage.Unlock();
            }
        }

        /// <summary>
        /// Handle the Front Buffer Available event, and take this opportunity to destroy all D3D resources.
        /// These D3D resources will be recreated lazily when they are needed again.
        /// </summary>
        /// <param name="sender">D3DImage that is sourcing the event</param>
        /// <param name="e">IsFrontBufferAvailable dependency property</param>
        public void D3DImageFrontBufferAvailableChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The front buffer is lost, so every D3D resource is released and frames are dropped
            // until it returns. When it returns, only the skip flag is cleared.
            if ((bool)e.NewValue != true)
            {
                if (m_areSurfacesInitialized == true)
                {
                    this.CleanupSurfaces();
                }

                // Cleared before CleanupD3D9 so the next InitD3D builds a new device instead of
                // returning early.
                m_isD3DInitialized = false;
                CleanupD3D9();
                m_shouldSkipRender = true;
            }
            else
            {
                m_shouldSkipRender = false;
            }
        }

        /// <summary>
        /// Set the StateChanged Event handler
        /// </summary>
        public StateChangedEventHandler StateChangedEventHandlerSink
        {
            set { m_StateChangedEventHandler = value; }
        }

        /// <summary>
        /// Gets/Sets the texture to be drawn with D3D
        /// </summary>
        public unsafe D3DImage texture
        {
            get
            {
                return m_d3dImage;
            }

            set
            {
                D3DImage tmpTexture = m_d3dImage;

                // Assigning the same instance again does nothing, so the handler is never hooked
                // twice.
                if (value != tmpTexture)
                {
                    if (null != tmpTexture)
                    {
                        // unhook frontbuffer handler
                        tmpTexture.IsFrontBufferAvailableChanged -= this.m_frontBufferAvailableChanged;

                        // release 3D backbuffer
                        // A null pointer detaches the old image from the surface it was showing.
                        // D3DImage throws unless SetBackBuffer runs between Lock and Unlock.
                        m_d3dImage.Lock();
                        m_d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                        m_d3dImage.Unlock();
                    }

                    // Set the new value
                    m_d3dImage = value;

                    // hook frontbuffer available
                    if (null != value)
                    {
                        // The delegate is created once and reused, so the -= on a later swap
                        // removes exactly the one that was added.
                        if (null == m_frontBufferAvailableChanged)
                        {
                            m_frontBufferAvailableChanged =
                                new DependencyPropertyChangedEventHandler(D3DImageFrontBufferAvailableChangedHandler);
                        }
                        value.IsFrontBufferAvailableChanged += m_frontBufferAvailableChanged;
                    }
                }
            }
        }

        #endregion D3DImage Helpers

        #region GardaLinShowVideoAPI

        public void show_setZoomMode(int mode)
        {
            // Any int is stored unchecked, and show_getZoomMode returns the same number.
            _zoomMode = (GardaLinShowVideoZoomMode)mode;
        }

        public int show_getZoomMode()
        {
            return (int)_zoomMode;
        }

        #endregion

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // The finally block disposes the lock even if cleanup throws.
                    _cleanUp();
                }
                finally
                {
                    _dataLock.Dispose();
                }
            }
            else
            {
                // The finalizer path releases only native resources and leaves the managed lock
                // alone.
                _finalCleanUp();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is suppressed to keep it from running
            // twice.
            GC.SuppressFinalize(this);
        }

        ~AlriTro()
        {
            Dispose(false);
        }

        #endregion IDisposable

    }
}
