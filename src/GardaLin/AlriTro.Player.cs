using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GardaLin
{
    public partial class AlriTro
    {
        // The sink's callbacks, called by the player's native code (cdecl).
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OpenVideoCallback(int mediaWidth, int mediaHeight, uint mediaFourcc);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void CloseVideoCallback();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ChangedStateCallback(Int32 state);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int WindowProcCallback(HWND__* hWnd, uint msg, uint wParam, int lParam);

        // The hidden window's procedure; the delegate lives as long as the class.
        private static readonly unsafe WindowProcCallback s_windowProc = new WindowProcCallback(Module1.WindowProc);

        /// <summary>
        /// Creates the data lock and the VLC player, whose sink leads to onOpenVideo, onCloseVideo
        /// and onChangedState. The GCHandle fields keep those delegates alive until
        /// destroyVLCPlayer.
        /// </summary>
        public unsafe AlriTro()
        {
            _dataLock = new ReaderWriterLockSlim();

            OpenVideoCallback openVideo = new OpenVideoCallback(onOpenVideo);
            CloseVideoCallback closeVideo = new CloseVideoCallback(onCloseVideo);
            ChangedStateCallback changedState = new ChangedStateCallback(onChangedState);
            _onOpenVideoCallbackDNHandle = GCHandle.Alloc(openVideo);
            _onCloseVideoCallbackDNHandle = GCHandle.Alloc(closeVideo);
            _onChangedStateCallbackDNHandle = GCHandle.Alloc(changedState);

            _playerHolderEventSink = (tagVLCPlayerHolderEventSink*)Module1.calloc(1u, 12u);
            if (_playerHolderEventSink == null)
            {
                destroyVLCPlayer();
                throw new OutOfMemoryException();
            }
            void** sink = (void**)_playerHolderEventSink;
            sink[0] = Marshal.GetFunctionPointerForDelegate(openVideo).ToPointer();
            sink[1] = Marshal.GetFunctionPointerForDelegate(closeVideo).ToPointer();
            sink[2] = Marshal.GetFunctionPointerForDelegate(changedState).ToPointer();

            _playerHolder = (IVLCPlayerHolder*)Module1.CreatePlayer(_playerHolderEventSink);
        }

        /// <summary>
        /// Releases the player, then the holder's memory, the sink and the callbacks' handles. The
        /// fields are left null, so a second call does nothing.
        /// </summary>
        protected unsafe void destroyVLCPlayer()
        {
            if (_playerHolder != null)
            {
                Module1.ReleasePlayer((VLCPlayerHolder*)_playerHolder);
                Module1.free(_playerHolder);
                _playerHolder = null;
            }

            if (_playerHolderEventSink != null)
            {
                Module1.free(_playerHolderEventSink);
                _playerHolderEventSink = null;
            }

            FreeHandle(ref _onOpenVideoCallbackDNHandle);
            FreeHandle(ref _onWriteVideoCallbackDNHandle);
            FreeHandle(ref _onCloseVideoCallbackDNHandle);
            FreeHandle(ref _onChangedStateCallbackDNHandle);
        }

        private static void FreeHandle(ref GCHandle handle)
        {
            if (handle.IsAllocated)
            {
                handle.Free();
            }
        }

        private unsafe VLCPlayerHolder* Holder
        {
            get { return (VLCPlayerHolder*)_playerHolder; }
        }

        #region GardaLinShowVideoAPI

        /// <summary>
        /// Adds a file path, or a location such as http://..., to the end of the playlist.
        /// </summary>
        public unsafe int show_add(string path)
        {
            fixed (char* text = path)
            {
                return Module1.Add(Holder, text);
            }
        }

        public unsafe int show_play()
        {
            return Module1.Play(Holder);
        }

        public unsafe int show_stop()
        {
            return Module1.Stop(Holder);
        }

        public unsafe int show_pause()
        {
            return Module1.Pause(Holder);
        }

        public unsafe int show_next()
        {
            return Module1.Next(Holder);
        }

        public unsafe int show_previous()
        {
            return Module1.Previous(Holder);
        }

        /// <summary>
        /// The media's length in milliseconds; 0 while the player is not ready.
        /// </summary>
        public unsafe long show_getLength()
        {
            long length = 0;
            Module1.GetLength(Holder, &length);
            return length;
        }

        public unsafe long show_getTime()
        {
            long time = 0;
            Module1.GetTime(Holder, &time);
            return time;
        }

        public unsafe int show_setTime(long time)
        {
            return Module1.SetTime(Holder, time);
        }

        /// <summary>
        /// The position in whole percents.
        /// </summary>
        public unsafe long show_getPosition()
        {
            long position = 0;
            Module1.GetPosition(Holder, &position);
            return position;
        }

        public unsafe int show_setPosition(long position)
        {
            return Module1.SetPosition(Holder, position);
        }

        public unsafe int show_getState()
        {
            return Module1.GetState(Holder);
        }

        public unsafe int show_setVolume(int volume)
        {
            return Module1.SetVolume(Holder, volume);
        }

        public unsafe int show_getVolume()
        {
            int volume = 0;
            Module1.GetVolume(Holder, &volume);
            return volume;
        }

        public unsafe int show_setMute(int mute)
        {
            return Module1.SetMute(Holder, mute);
        }

        public unsafe int show_getCount()
        {
            return Module1.GetCount(Holder);
        }

        /// <summary>
        /// 0 plays the list once, 1 loops over it, 2 repeats the current item.
        /// </summary>
        public unsafe int show_setPlaybackMode(int mode)
        {
            return Module1.SetPlaybackMode(Holder, mode);
        }

        public unsafe void show_removeAt(int index)
        {
            Module1.RemoveAt(Holder, index);
        }

        /// <summary>
        /// The audio delay in microseconds.
        /// </summary>
        public unsafe int show_setAudioDelay(long delay)
        {
            return Module1.SetAudioDelay(Holder, delay);
        }

        public unsafe long show_getAudioDelay()
        {
            return Module1.GetAudioDelay(Holder);
        }

        #endregion
    }
}
