using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The native types of the global namespace: the player holder, LibVLC, Win32 and Direct3D 9Ex.
// Classes are raw native storage of their x86 size; Module1 reads their fields by offset.

/// <summary>
/// The player holder's interface: its only field is the vtable pointer at +0.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
public struct IVLCPlayerHolder
{
}

/// <summary>
/// IVLCPlayerHolder, then +4 instance, +8 media player, +12 list player, +16 media list, +20 cached
/// volume, +24 frame buffer, +28 the tagVLCPlayerHolderEventSink given at creation.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct VLCPlayerHolder
{
}

/// <summary>
/// +0 open-video callback (int width, int height, uint fourcc), +4 close-video callback (),
/// +8 state callback (int state), each a native function pointer.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
public struct tagVLCPlayerHolderEventSink
{
}

// gcroot<String^>: a GCHandle stored as a pointer.
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct nh
{
}

internal enum __enative_startup_state
{
	__uninitialized,
	__initializing,
	__initialized
}

// LibVLC handles, opaque.
[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct libvlc_instance_t
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct libvlc_media_player_t
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct libvlc_media_list_player_t
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct libvlc_media_list_t
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct libvlc_media_t
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct libvlc_event_manager_t
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct vlc_object_t
{
}

// The event's type at +0 and its sender at +4, then the type's own data.
[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct libvlc_event_t
{
}

// An 8-byte union passed by value.
[StructLayout(LayoutKind.Explicit, Size = 8)]
internal unsafe struct vlc_value_t
{
	[FieldOffset(0)]
	public long i_int;

	[FieldOffset(0)]
	public sbyte* psz_string;

	[FieldOffset(0)]
	public void* p_address;
}

internal enum libvlc_state_t
{
	libvlc_NothingSpecial,
	libvlc_Opening,
	libvlc_Buffering,
	libvlc_Playing,
	libvlc_Paused,
	libvlc_Stopped,
	libvlc_Ended,
	libvlc_Error
}

internal enum libvlc_playback_mode_t
{
	libvlc_playback_mode_default,
	libvlc_playback_mode_loop,
	libvlc_playback_mode_repeat
}

// Win32
[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct HWND__
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HMENU__
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HINSTANCE__
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HKEY__
{
}

public struct tagRECT
{
	public int left;
	public int top;
	public int right;
	public int bottom;
}

internal struct tagSIZE
{
	public int cx;
	public int cy;
}

// cbSize, style, lpfnWndProc, cbClsExtra, cbWndExtra, hInstance, hIcon, hCursor, hbrBackground,
// lpszMenuName, lpszClassName, hIconSm.
[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct tagWNDCLASSEXW
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct tagVARIANT
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _EXCEPTION_POINTERS
{
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct _RTL_CRITICAL_SECTION
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _s__ThrowInfo
{
}

// Direct3D 9Ex
public enum _D3DFORMAT
{
	D3DFMT_UNKNOWN = 0,
	D3DFMT_R8G8B8 = 20,
	D3DFMT_A8R8G8B8 = 21,
	D3DFMT_X8R8G8B8 = 22,
	D3DFMT_R5G6B5 = 23,
	D3DFMT_UYVY = 0x59565955,
	D3DFMT_YUY2 = 0x32595559
}

// COM interfaces: the vtable pointer at +0.
[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct IDirect3D9Ex
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct IDirect3DDevice9Ex
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
public struct IDirect3DSurface9
{
}
