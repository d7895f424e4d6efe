using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

using ATL;

// The player holder's creation and the LibVLC callbacks it registers: vmem's video callbacks
// and the media player's events. Layout: see ReleasePlayer; +28 is the event sink.
internal partial class Module1
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal unsafe delegate uint libvlc_video_format_cb(void** opaque, sbyte* chroma, uint* width, uint* height, uint* pitches, uint* lines);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal unsafe delegate void libvlc_video_cleanup_cb(void* opaque);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal unsafe delegate void* libvlc_video_lock_cb(void* opaque, void** planes);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal unsafe delegate void libvlc_video_unlock_cb(void* opaque, void* picture, void** planes);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal unsafe delegate void libvlc_callback_t(libvlc_event_t* p_event, void* p_user_data);

	// The delegates live as long as the module, so the native pointers LibVLC holds stay valid.
	internal static unsafe readonly libvlc_video_format_cb setupVideoCallback = new libvlc_video_format_cb(SetupVideo);

	internal static unsafe readonly libvlc_video_cleanup_cb cleanupVideoCallback = new libvlc_video_cleanup_cb(CleanupVideo);

	internal static unsafe readonly libvlc_video_lock_cb lockVideoCallback = new libvlc_video_lock_cb(LockVideo);

	internal static unsafe readonly libvlc_video_unlock_cb unlockVideoCallback = new libvlc_video_unlock_cb(UnlockVideo);

	internal static unsafe readonly libvlc_callback_t handleEventCallback = new libvlc_callback_t(HandleEvent);

	// 'RV32': packed 32-bit BGRA, one plane.
	internal const uint FOURCC_RV32 = 0x32335652;

	// MediaPlayerOpening, Playing, Paused, Stopped, EndReached, EncounteredError.
	internal static readonly int[] playerEvents = { 0x102, 0x104, 0x105, 0x106, 0x109, 0x10A };

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int libvlc_event_attach(libvlc_event_manager_t* p_event_manager, int i_event_type, IntPtr f_callback, void* user_data);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_release(libvlc_media_t* p_md);

	/// <summary>
	/// Creates a holder for sink. The LibVLC instance, media player, list player and media list
	/// are joined, vmem renders into the holder's frame buffer, and the player's events reach
	/// HandleEvent. When LibVLC fails, the holder is returned without them, so every control
	/// gives its not-ready answer.
	/// </summary>
	internal unsafe static VLCPlayerHolder* CreatePlayer(tagVLCPlayerHolderEventSink* sink)
	{
		byte* holder = (byte*)calloc(1u, 32u);
		if (holder == null)
		{
			throw new OutOfMemoryException();
		}
		// No volume has been set yet, so the first SetVolume always reaches LibVLC.
		*(int*)(holder + 20) = -1;
		*(tagVLCPlayerHolderEventSink**)(holder + 28) = sink;
		libvlc_instance_t* instance = libvlc_new(0, null);
		if (instance == null)
		{
			return (VLCPlayerHolder*)holder;
		}
		*(libvlc_instance_t**)(holder + 4) = instance;
		libvlc_media_player_t* player = libvlc_media_player_new(instance);
		libvlc_media_list_player_t* listPlayer = libvlc_media_list_player_new(instance);
		libvlc_media_list_t* mediaList = libvlc_media_list_new(instance);
		*(libvlc_media_player_t**)(holder + 8) = player;
		*(libvlc_media_list_player_t**)(holder + 12) = listPlayer;
		*(libvlc_media_list_t**)(holder + 16) = mediaList;
		if (player == null || listPlayer == null || mediaList == null)
		{
			ReleasePlayer((VLCPlayerHolder*)holder);
			return (VLCPlayerHolder*)holder;
		}
		libvlc_media_list_player_set_media_player(listPlayer, player);
		libvlc_media_list_player_set_media_list(listPlayer, mediaList);

		vlc_object_t* playerObject = (vlc_object_t*)player;
		vlc_value_t value = default(vlc_value_t);
		IntPtr vmem = Marshal.StringToHGlobalAnsi("vmem");
		value.psz_string = (sbyte*)vmem;
		SetVariable(playerObject, "vout", 0x40, value);
		Marshal.FreeHGlobal(vmem);
		value.p_address = Marshal.GetFunctionPointerForDelegate(setupVideoCallback).ToPointer();
		SetVariable(playerObject, "vmem-setup", 0x70, value);
		value.p_address = Marshal.GetFunctionPointerForDelegate(cleanupVideoCallback).ToPointer();
		SetVariable(playerObject, "vmem-cleanup", 0x70, value);
		value.p_address = Marshal.GetFunctionPointerForDelegate(lockVideoCallback).ToPointer();
		SetVariable(playerObject, "vmem-lock", 0x70, value);
		value.p_address = Marshal.GetFunctionPointerForDelegate(unlockVideoCallback).ToPointer();
		SetVariable(playerObject, "vmem-unlock", 0x70, value);
		value.p_address = holder;
		SetVariable(playerObject, "vmem-data", 0x70, value);

		libvlc_event_manager_t* events = libvlc_media_player_event_manager(player);
		IntPtr handler = Marshal.GetFunctionPointerForDelegate(handleEventCallback);
		foreach (int type in playerEvents)
		{
			libvlc_event_attach(events, type, handler, holder);
		}
		return (VLCPlayerHolder*)holder;
	}

	// var_Create then var_SetChecked of a variable of the given type on a LibVLC object.
	private unsafe static void SetVariable(vlc_object_t* obj, string name, int type, vlc_value_t value)
	{
		IntPtr text = Marshal.StringToHGlobalAnsi(name);
		try
		{
			var_Create(obj, (sbyte*)text, type);
			var_SetChecked(obj, (sbyte*)text, type, value);
		}
		finally
		{
			Marshal.FreeHGlobal(text);
		}
	}

	/// <summary>
	/// vmem's setup: asks for RV32 at the video's size, allocates the holder's frame buffer at
	/// +24 and tells the sink's open-video callback. Returns the buffer count, 0 to refuse.
	/// </summary>
	internal unsafe static uint SetupVideo(void** opaque, sbyte* chroma, uint* width, uint* height, uint* pitches, uint* lines)
	{
		byte* holder = (byte*)*opaque;
		*(uint*)chroma = FOURCC_RV32;
		*pitches = *width * 4u;
		*lines = *height;
		void* buffer = calloc(*pitches, *lines);
		if (buffer == null)
		{
			return 0u;
		}
		*(void**)(holder + 24) = buffer;
		void** sink = *(void***)(holder + 28);
		if (sink != null && sink[0] != null)
		{
			((delegate* unmanaged[Cdecl]<int, int, uint, void>)sink[0])((int)*width, (int)*height, FOURCC_RV32);
		}
		return 1u;
	}

	/// <summary>
	/// vmem's cleanup: tells the sink's close-video callback, then frees the frame buffer.
	/// </summary>
	internal unsafe static void CleanupVideo(void* opaque)
	{
		byte* holder = (byte*)opaque;
		void** sink = *(void***)(holder + 28);
		if (sink != null && sink[1] != null)
		{
			((delegate* unmanaged[Cdecl]<void>)sink[1])();
		}
		free(*(void**)(holder + 24));
		*(void**)(holder + 24) = null;
	}

	/// <summary>
	/// VLCPlayerHolder::HandleEvent: passes the player's current state to the sink's state
	/// callback.
	/// </summary>
	internal unsafe static void ajk(VLCPlayerHolder* holder, libvlc_event_t* p_event)
	{
		void** sink = *(void***)((byte*)holder + 28);
		if (sink != null && sink[2] != null)
		{
			((delegate* unmanaged[Cdecl]<int, void>)sink[2])(GetState(holder));
		}
	}

	/// <summary>
	/// Appends a media to the end of the list: a location when the text holds "://", else a file
	/// path, given to LibVLC in UTF-8. E_FAIL when the player is not ready or LibVLC refuses it.
	/// </summary>
	internal unsafe static int Add(VLCPlayerHolder* holder, char* path)
	{
		libvlc_instance_t* instance = *(libvlc_instance_t**)((byte*)holder + 4);
		if (*(void**)((byte*)holder + 12) == null || instance == null)
		{
			return unchecked((int)0x80004005);
		}
		std.br text;
		ConstructWideString(&text, path);
		bool isLocation;
		fixed (char* separator = "://")
		{
			isLocation = FindWideString(&text, separator, 0u, 3u) != uint.MaxValue;
		}
		DestroyWideString(&text);
		jc utf8;
		ConstructNarrowConversion(&utf8, path, 65001u);
		libvlc_media_t* media;
		try
		{
			sbyte* mrl = NarrowConversionValue(&utf8);
			media = isLocation ? libvlc_media_new_location(instance, mrl) : libvlc_media_new_path(instance, mrl);
		}
		finally
		{
			DestroyNarrowConversion(&utf8);
		}
		if (media == null)
		{
			return unchecked((int)0x80004005);
		}
		libvlc_media_list_t* mediaList = *(libvlc_media_list_t**)((byte*)holder + 16);
		libvlc_media_list_lock(mediaList);
		int result = libvlc_media_list_insert_media(mediaList, media, libvlc_media_list_count(mediaList));
		libvlc_media_list_unlock(mediaList);
		// The list keeps its own reference.
		libvlc_media_release(media);
		return result == 0 ? 0 : unchecked((int)0x80004005);
	}

	internal unsafe static int Play(VLCPlayerHolder* holder)
	{
		libvlc_media_list_player_t* listPlayer = *(libvlc_media_list_player_t**)((byte*)holder + 12);
		if (listPlayer == null)
		{
			return unchecked((int)0x80004005);
		}
		libvlc_media_list_player_play(listPlayer);
		return 0;
	}
}
