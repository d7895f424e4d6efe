/*
 * Connects native code and the CLR for a libvlc-based media player. It declares P/Invoke entry
 * points into the Windows, C/C++ runtime and libvlc libraries, reimplements small pieces of the
 * C++ standard library and ATL over raw pointers, and runs the module's load and unload machinery.
 * The string and vector helpers work directly on fixed byte offsets, so every method that touches
 * a given layout must agree on those offsets. The player methods read libvlc handles from fixed
 * offsets inside a VLCPlayerHolder, and most of them refuse to act while the list player slot is
 * null. Module start-up counts domains and keeps a failure message in a GC-rooted string. Exit
 * callbacks are appended to encoded pointer tables under a shared managed lock, and that lock must
 * exist before any registration.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

using ATL;
using c;

internal partial class Module1
{
	/// <summary>
	/// DomainUnload sets this to 1 through Interlocked.Exchange the first time it runs, and later
	/// calls then skip the teardown. ResetUninitialized clears it. FixedAddressValueType keeps each
	/// of these statics at one address for the life of the domain, so native code can hold pointers
	/// to them.
	/// </summary>
	[FixedAddressValueType]
	internal static int uninitialized;

	/// <summary>
	/// ResetFirstProgressState returns this to its default value. The three other Progress.State
	/// fields below follow the same pattern, each with its own reset method.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress.State firstProgressState;

	/// <summary>
	/// ResetDomainFlag clears this back to false.
	/// </summary>
	[FixedAddressValueType]
	internal static bool domainFlag;

	[FixedAddressValueType]
	internal static Progress.State secondProgressState;

	/// <summary>
	/// DomainUnload does nothing while this is zero. ResetInitialized sets it back to zero.
	/// </summary>
	[FixedAddressValueType]
	internal static int initialized;

	[FixedAddressValueType]
	internal static Progress.State thirdProgressState;

	[FixedAddressValueType]
	internal static Progress.State fourthProgressState;

	/// <summary>
	/// Capacity, in entries, of the per-domain exit table. _initatexit_app_domain starts it at 32,
	/// and the growth scheme in _atexit_helper enlarges such a capacity when the table fills.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	// The exit tables hold function pointers as void*: Mono 6.8 cannot compile a pointer to a
	// function pointer type.
	[FixedAddressValueType]
	internal static unsafe void** __onexitbegin_app_domain;

	/// <summary>
	/// Encoded pointer one past the last registered entry. It equals __onexitbegin_app_domain while
	/// the table is empty.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void** __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value for the lock object. GetLockHandle turns it back into a GCHandle, and
	/// null means no handle is stored.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void* lockHandle;

	/// <summary>
	/// Counts InitializeLock calls not yet matched by TerminateLock. It is updated with plain reads
	/// and writes, not Interlocked, so calls that change it need to be serialised.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockCount;

	/// <summary>
	/// EncodePointer and DecodePointer are used as a pair around the exit tables. Values are stored
	/// encoded and must be decoded before they are used as addresses.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	public static extern unsafe void* DecodePointer(void* Ptr);

	[DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public static extern unsafe void* _encoded_null();

	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public static extern unsafe void* EncodePointer(void* Ptr);

	/// <summary>
	/// The msvcp100 imports bind mangled C++ member functions with ThisCall, so the first argument
	/// is always the object pointer.
	/// </summary>
	[DllImport("msvcp100.dll", EntryPoint = "?_Orphan_all@_Container_base0@std@@QAEXXZ", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void OrphanAll([In] std._Container_base0* _This);

	[DllImport("msvcp100.dll", EntryPoint = "?_Incref@facet@locale@std@@QAEXXZ", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void IncrementFacetRef([In] std.locale.facet* _This);

	[DllImport("msvcp100.dll", EntryPoint = "?_Throw_bad_cast@std@@YAXXZ", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ThrowBadCast([In] sbyte* _Message);

	/// <summary>
	/// MulDiv multiplies and divides through a 64-bit intermediate with rounding, and returns -1 on
	/// overflow or a zero denominator. LetterboxRect checks for that -1.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "MulDiv", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int MulDiv(int nNumber, int nNumerator, int nDenominator);

	[DllImport("USER32.dll", EntryPoint = "SetRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int SetRect(tagRECT* lprc, int xLeft, int yTop, int xRight, int yBottom);

	[DllImport("d3d9.dll", EntryPoint = "Direct3DCreate9Ex", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int Direct3DCreate9Ex(uint SDKVersion, IDirect3D9Ex** ppD3D);

	[DllImport("USER32.dll", EntryPoint = "CreateWindowExW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe HWND__* CreateWindowExW(uint dwExStyle, char* lpClassName, char* lpWindowName, uint dwStyle, int X, int Y, int nWidth, int nHeight, HWND__* hWndParent, HMENU__* hMenu, HINSTANCE__* hInstance, void* lpParam);

	[DllImport("USER32.dll", EntryPoint = "RegisterClassExW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe ushort RegisterClassExW(tagWNDCLASSEXW* lpwcx);

	[DllImport("KERNEL32.dll", EntryPoint = "GetModuleHandleW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe HINSTANCE__* GetModuleHandleW(char* lpModuleName);

	[DllImport("USER32.dll", EntryPoint = "DefWindowProcW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int DefWindowProcW([In] HWND__* hWnd, [In] uint msg, [In] uint wParam, [In] int lParam);

	[DllImport("msvcp100.dll", EntryPoint = "?_Xlength_error@std@@YAXPBD@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ThrowLengthError([In] sbyte* _Message);

	[DllImport("msvcp100.dll", EntryPoint = "?_Throw_Cpp_error@std@@YAXH@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ThrowCppError([In] void* _Obj, [In] int _Code);

	/// <summary>
	/// The VCRUNTIME140 entries below support C++ exception handling: querying sizes, filtering,
	/// registering, throwing, copying and destroying exception objects and exception_ptr values.
	/// </summary>
	[DllImport("VCRUNTIME140_1.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("VCRUNTIME140.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxDetectRethrow([In] void* p);

	[DllImport("VCRUNTIME140.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxRegisterExceptionObject([In] void* p, [In] void* pRegistrationInfo);

	[DllImport("VCRUNTIME140.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxExceptionFilter([In] void* ppExcept, [In] void* pType, [In] int adjectives, [In][Optional] void* pFrameInfo);

	[DllImport("msvcrt.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* @new([In] uint sz);

	[DllImport("msvcp100.dll", EntryPoint = "??0exception@std@@QAE@ABV01@@Z", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.exception* ConstructException([In] std.exception* _This, [In] std.exception* _Right);

	[DllImport("VCRUNTIME140.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void _CxxThrowException([Optional] void* pExceptionObject, [Optional] _s__ThrowInfo* pThrowInfo);

	[DllImport("VCRUNTIME140.dll", EntryPoint = "__ExceptionPtrDestroy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DestroyExceptionPtr([In] void* p);

	[DllImport("VCRUNTIME140.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* memmove([Out] void* dest, [In] void* pSource, [In] uint count);

	[DllImport("VCRUNTIME140.dll", EntryPoint = "__ExceptionPtrCopy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __ExceptionPtrCopy([In][Out] void* p, [In] void* pSource);

	[DllImport("msvcrt.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete([In] void* p);

	[DllImport("msvcp100.dll", EntryPoint = "??1exception@std@@UAE@XZ", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DestroyException([In] std.exception* _This);

	[DllImport("msvcp100.dll", EntryPoint = "??0exception@std@@QAE@ABQBD@Z", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.exception* ConstructException([In] std.exception* _This, [In] sbyte** _What);

	[DllImport("msvcp100.dll", EntryPoint = "?_Swap_all@_Container_base0@std@@QAEXAAU12@@Z", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SwapAll([In] std._Container_base0* _This, [In] std._Container_base0* _Right);

	/// <summary>
	/// _recalloc resizes a block and zero-fills any added bytes. AllocateConversionBuffer uses it
	/// to enlarge a heap conversion buffer that already exists.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "_recalloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _recalloc([In] void* _Memory, [In] uint _Count, [In] uint _Size);

	/// <summary>
	/// The libvlc imports use Cdecl. Their pointer arguments are the opaque handles kept at fixed
	/// offsets in a VLCPlayerHolder.
	/// </summary>
	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe long libvlc_audio_get_delay(libvlc_media_player_t* p_mi);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int libvlc_audio_set_delay(libvlc_media_player_t* p_mi, long i_delay);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* libvlc_media_get_mrl(libvlc_media_t* p_md);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int libvlc_media_list_remove_index(libvlc_media_list_t* p_ml, int index);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe libvlc_media_t* libvlc_media_list_item_at_index(libvlc_media_list_t* p_ml, int index);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_list_unlock(libvlc_media_list_t* p_ml);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int libvlc_media_list_insert_media(libvlc_media_list_t* p_ml, libvlc_media_t* p_md, int index);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_list_lock(libvlc_media_list_t* p_ml);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_add_option(libvlc_media_t* p_md, sbyte* psz_options);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe libvlc_media_t* libvlc_media_new_location(libvlc_instance_t* p_instance, sbyte* psz_mrl);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe libvlc_media_t* libvlc_media_new_path(libvlc_instance_t* p_instance, sbyte* path);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_list_player_set_playback_mode(libvlc_media_list_player_t* p_mlp, libvlc_playback_mode_t e_mode);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int libvlc_media_list_count(libvlc_media_list_t* p_ml);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_audio_output_device_set(libvlc_media_player_t* p_mi, sbyte* psz_audio_output, sbyte* psz_device_id);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_audio_set_mute(libvlc_media_player_t* p_mi, int status);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int libvlc_audio_get_volume(libvlc_media_player_t* p_mi);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int libvlc_audio_set_volume(libvlc_media_player_t* p_mi, int i_volume);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe libvlc_state_t libvlc_media_player_get_state(libvlc_media_player_t* p_mi);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_player_set_position(libvlc_media_player_t* p_mi, float f_pos);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe float libvlc_media_player_get_position(libvlc_media_player_t* p_mi);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_player_set_time(libvlc_media_player_t* p_mi, long i_time);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe long libvlc_media_player_get_time(libvlc_media_player_t* p_mi);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe long libvlc_media_player_get_length(libvlc_media_player_t* p_mi);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_player_set_pause(libvlc_media_player_t* p_mi, int do_pause);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe libvlc_media_t* libvlc_media_player_get_media(libvlc_media_player_t* p_mi);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int libvlc_media_list_player_previous(libvlc_media_list_player_t* p_mlp);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int libvlc_media_list_player_next(libvlc_media_list_player_t* p_mlp);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_list_player_pause(libvlc_media_list_player_t* p_mlp);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep([In] uint dwMilliseconds);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int libvlc_media_list_player_is_playing(libvlc_media_list_player_t* p_mlp);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_list_player_stop(libvlc_media_list_player_t* p_mlp);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int libvlc_media_list_player_play_item_at_index(libvlc_media_list_player_t* p_mlp, int i_index);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_list_player_play(libvlc_media_list_player_t* p_mlp);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_release(libvlc_instance_t* p_instance);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_player_release(libvlc_media_player_t* p_mi);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_list_release(libvlc_media_list_t* p_ml);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_list_player_release(libvlc_media_list_player_t* p_mlp);

	[DllImport("libvlc.dll", EntryPoint = "libvlc_media_player_event_manager", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe libvlc_event_manager_t* libvlc_media_player_event_manager(libvlc_media_player_t* p_mi);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_list_player_set_media_list(libvlc_media_list_player_t* p_mlp, libvlc_media_list_t* p_mlist);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_media_list_player_set_media_player(libvlc_media_list_player_t* p_mlp, libvlc_media_player_t* p_mi);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe libvlc_media_list_t* libvlc_media_list_new(libvlc_instance_t* p_instance);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe libvlc_media_list_player_t* libvlc_media_list_player_new(libvlc_instance_t* p_instance);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe libvlc_media_player_t* libvlc_media_player_new(libvlc_instance_t* p_libvlc_instance);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void libvlc_retain(libvlc_instance_t* p_instance);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe libvlc_instance_t* libvlc_new(int argc, sbyte** argv);

	[DllImport("libvlc.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* getenv(sbyte* _VarName);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int putenv(sbyte* _EnvString);

	[DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe char* apj([In] char* _Str, [In][MarshalAs(UnmanagedType.U2)] char _Ch);

	[DllImport("msvcr100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe char* wcsstr([In] char* _Str, [In] char* _SubStr);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe uint GetModuleFileNameW([Optional] HINSTANCE__* hModule, [Out] char* lpFilename, [In] uint nSize);

	[DllImport("OLEAUT32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int VariantCopy([Out] tagVARIANT* pvargDest, [In] tagVARIANT* pvargSrc);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int lstrlenA(sbyte* lpString);

	[DllImport("OLEAUT32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe char* SysAllocStringByteLen([In][Optional] sbyte* psz, [In] uint len);

	[DllImport("OLEAUT32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe uint SysStringByteLen([In] char* bstr);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DeleteCriticalSection([In] _RTL_CRITICAL_SECTION* lpCriticalSection);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetLastError();

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int lstrlenW(char* lpString);

	/// <summary>
	/// Both conversion calls return 0 on failure and set the thread's last error.
	/// InitNarrowConversion and InitWideConversion read that error to detect an undersized buffer.
	/// </summary>
	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int WideCharToMultiByte(uint CodePage, uint dwFlags, char* lpWideCharStr, int cchWideChar, sbyte* lpMultiByteStr, int cbMultiByte, sbyte* lpDefaultChar, int* lpUsedDefaultChar);

	[DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int MultiByteToWideChar(uint CodePage, uint dwFlags, sbyte* lpMultiByteStr, int cbMultiByte, char* lpWideCharStr, int cchWideChar);

	[DllImport("libvlccore.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int var_Create(vlc_object_t* p_obj, [In] sbyte* psz_name, int i_type);

	[DllImport("libvlccore.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int var_SetChecked(vlc_object_t* p_obj, [In] sbyte* psz_name, int i_type, vlc_value_t val);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* calloc([In] uint num, [In] uint size);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* aot([In] uint sz);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void free(void* _Memory);

	/// <summary>
	/// _getFiberPtrId and __security_init_cookie have no DllImport. Their binding comes from
	/// MethodImplOptions.Unmanaged rather than from a named library.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _getFiberPtrId();

	[DllImport("c100.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _amsg_exit(int arg1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[DllImport("VCRUNTIME140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("VCRUNTIME140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __FrameUnwindFilter([In] _EXCEPTION_POINTERS* ep);

	[DllImport("VCRUNTIME140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	/// <summary>
	/// Copy-assigns an exception_ptr by delegating to __ExceptionPtrCopy, then returns self so
	/// assignments can chain.
	/// </summary>
	[SpecialName]
	internal unsafe static std._Exception_ptr* CopyExceptionPtr(std._Exception_ptr* self, std._Exception_ptr* _Rhs)
	{
		__ExceptionPtrCopy(self, _Rhs);
		return self;
	}

	internal unsafe static void* @new(uint size, [In] void* _Where)
	{
		return _Where;
	}

	/// <summary>
	/// Matching placement delete, which frees nothing. When a construct helper calls it after a
	/// failed copy, the slot is left as raw memory for its owner to handle.
	/// </summary>
	internal unsafe static void delete(void* pointer, void* place)
	{
	}

	/// <summary>
	/// _N counts 16-bit characters, so a shift doubles it into the byte count memmove needs; for
	/// example, 5 characters become 10 bytes. memmove permits the two ranges to overlap.
	/// </summary>
	internal unsafe static char* wmemmove(char* _S1, char* _S2, uint _N)
	{
		return (char*)memmove(_S1, _S2, _N << 1);
	}

	/// <summary>
	/// Counts characters up to, but not including, the first NUL. The buffer must be terminated, or
	/// the scan runs past its end.
	/// </summary>
	internal unsafe static uint WideLength(char* _First)
	{
		char* end = _First;
		while (*end != '\0')
		{
			end++;
		}
		return (uint)(end - _First);
	}

	/// <summary>
	/// Uses the same byte count as wmemmove, _Count * 2, and the ranges may overlap.
	/// </summary>
	internal unsafe static char* WideCopy(char* _First1, char* _First2, uint _Count)
	{
		return (char*)memmove(_First1, _First2, _Count << 1);
	}

	internal unsafe static void WideAssign(char* _Left, char* _Right)
	{
		*_Left = *_Right;
	}

	/// <summary>
	/// Copies the container's first pointer-sized word into the iterator's first word. A null
	/// parent leaves the iterator untouched.
	/// </summary>
	internal unsafe static void AdoptIterator(std._Iterator_base12* self, std._Container_base12* _Parent)
	{
		if (_Parent != null)
		{
			*(void**)self = *(void**)_Parent;
		}
	}

	/// <summary>
	/// Assignment for a type with no state to copy: it returns self and never reads other. The
	/// other AssignNoOp overloads behave the same way.
	/// </summary>
	[SpecialName]
	internal unsafe static std.bg* AssignNoOp(std.bg* self, std.bg* other)
	{
		return self;
	}

	/// <summary>
	/// Destroys the object through the std::exception destructor by casting self to that base.
	/// DestroySystemError and DestroyIosFailure do the same.
	/// </summary>
	internal unsafe static void DestroyRuntimeError(std.runtime_error* self)
	{
		DestroyException((std.exception*)self);
	}

	/// <summary>
	/// Copies the locale's implementation pointer and increments that facet's reference count. Both
	/// locales then share one implementation, so each must be released to balance the count.
	/// </summary>
	[SpecialName]
	internal unsafe static std.locale* CopyLocale(std.locale* self, std.locale* _Right)
	{
		void* implementation = *(void**)_Right;
		*(void**)self = implementation;
		IncrementFacetRef((std.locale.facet*)implementation);
		return self;
	}

	internal unsafe static void DestroySystemError(std.system_error* self)
	{
		DestroyException((std.exception*)self);
	}

	internal unsafe static void DestroyIosFailure(std.ios_base.failure* self)
	{
		DestroyException((std.exception*)self);
	}

	/// <summary>
	/// Passes every message to DefWindowProcW unchanged, so windows using this procedure get only
	/// default handling.
	/// </summary>
	internal unsafe static int WindowProc(HWND__* hWnd, uint msg, uint wParam, int lParam)
	{
		return DefWindowProcW(hWnd, msg, wParam, lParam);
	}

	/// <summary>
	/// Fits the largest rectangle of the given aspect ratio inside rcDest and centres it. Returns 0
	/// on success or a failure HRESULT. Example: a 16:9 ratio in a rectangle from 0,0 to 800,600
	/// gives 0,75,800,525.
	/// </summary>
	internal unsafe static int LetterboxRect(tagSIZE* aspectRatio, tagRECT* rcDest, tagRECT* prcResult)
	{
		// A null output rectangle returns E_POINTER before any input is read. rcDest is used
		// without a null test.
		if (prcResult == null)
		{
			return unchecked((int)0x80004003);
		}
		// tagSIZE is read as two ints, cx at offset 0 and cy at offset 4. Either one being zero
		// returns E_INVALIDARG, which also keeps MulDiv from dividing by zero.
		int aspectWidth = *(int*)aspectRatio;
		if (aspectWidth == 0)
		{
			return unchecked((int)0x80070057);
		}
		int aspectHeight = *(int*)((byte*)aspectRatio + 4);
		if (aspectHeight == 0)
		{
			return unchecked((int)0x80070057);
		}
		int* dest = (int*)rcDest;
		int* result = (int*)prcResult;
		// tagRECT is read as four ints: left, top, right and bottom, at offsets 0, 4, 8 and 12.
		int destWidth = dest[2] - dest[0];
		int destHeight = dest[3] - dest[1];
		// First the full height is used and the width derived from the ratio. If that width is too
		// wide, the full width is used and the height derived instead, so the result always fits.
		// Example, 16:9 in 800x600: MulDiv(600, 16, 9) is 1067, which exceeds 800, so width
		// becomes 800 and height MulDiv(800, 9, 16) = 450.
		int width = MulDiv(destHeight, aspectWidth, aspectHeight);
		int height = destHeight;
		if (width > destWidth)
		{
			width = destWidth;
			height = MulDiv(destWidth, aspectHeight, aspectWidth);
		}
		// MulDiv reports overflow as -1, and that is returned as E_FAIL.
		if (width == -1 || height == -1)
		{
			return unchecked((int)0x80004005);
		}
		// Splits the spare space evenly on both sides. For 800x450 inside 800x600 at the origin,
		// left is 0 and top is (600 - 450) / 2 = 75.
		int left = dest[0] + (destWidth - width) / 2;
		result[0] = left;
		result[2] = left + width;
		int top = dest[1] + (destHeight - height) / 2;
		result[1] = top;
		result[3] = top + height;
		return 0;
	}

	/// <summary>
	/// Copy construction. Self is first put into the empty inline state: capacity word at offset 20
	/// set to 7, length at offset 16 set to 0, first character NUL. Then all of _Right is passed to
	/// acq with offset 0 and count uint.MaxValue.
	/// </summary>
	[SpecialName]
	internal unsafe static std.br* ConstructWideString(std.br* self, std.br* _Right)
	{
		*(int*)((byte*)self + 20) = 7;
		*(int*)((byte*)self + 16) = 0;
		*(char*)self = '\0';
		acq(self, _Right, 0u, uint.MaxValue);
		return self;
	}

	/// <summary>
	/// Layout used throughout these helpers: up to 7 characters plus NUL live inline in the first
	/// 16 bytes, and once the word at offset 20 is 8 or more, the first word is a heap pointer.
	/// After the empty setup, _Ptr is measured up to its NUL and acq receives the pointer and that
	/// length.
	/// </summary>
	internal unsafe static std.br* ConstructWideString(std.br* self, char* _Ptr)
	{
		*(int*)((byte*)self + 20) = 7;
		*(int*)((byte*)self + 16) = 0;
		*(char*)self = '\0';
		char* end = _Ptr;
		while (*end != '\0')
		{
			end++;
		}
		uint length = (uint)(end - _Ptr);
		acq(self, _Ptr, length);
		return self;
	}

	/// <summary>
	/// Frees the heap buffer only when the capacity word is 8 or more, since smaller values mean
	/// the text is inline. It then resets to the empty inline state, so calling it a second time
	/// frees nothing.
	/// </summary>
	internal unsafe static void DestroyWideString(std.br* self)
	{
		if (8u <= *(uint*)((byte*)self + 20))
		{
			delete(*(void**)self);
		}
		*(int*)((byte*)self + 20) = 7;
		*(int*)((byte*)self + 16) = 0;
		*(char*)self = '\0';
	}

	/// <summary>
	/// Reads the character count kept at offset 16.
	/// </summary>
	internal unsafe static uint WideStringSize(std.br* self)
	{
		return *(uint*)((byte*)self + 16);
	}

	/// <summary>
	/// The three words at offsets 0, 4 and 8 are the start of storage, one past the last element,
	/// and one past the end of storage. VectorSize and VectorCapacity divide their byte distances
	/// by the 28-byte element size. All three are null until the first growth.
	/// </summary>
	internal unsafe static std.cp* ConstructVector(std.cp* self)
	{
		*(void**)self = null;
		*(void**)((byte*)self + 4) = null;
		*(void**)((byte*)self + 8) = null;
		return self;
	}

	internal unsafe static void DestroyVector(std.cp* self)
	{
		TidyVector(self);
	}

	/// <summary>
	/// Appends a copy of _Val to the end of the vector of 28-byte elements.
	/// </summary>
	internal unsafe static void PushBackCopy(std.cp* self, std.br* _Val)
	{
		std.br* last = *(std.br**)((byte*)self + 4);
		std.br* source = _Val;
		// If _Val lies inside this vector's own elements, growing could move its storage. The
		// element index is therefore saved first and the source rebuilt from the start pointer
		// afterwards. Example: _Val 56 bytes past the start is index 2, and the source becomes the
		// start plus 56 after acx runs.
		if (_Val < last && *(std.br**)self <= _Val)
		{
			long index = ((byte*)_Val - (byte*)*(std.br**)self) / 28;
			// When the end pointer has reached the end of storage there is no free slot, so acx is
			// called with 1 before anything is constructed.
			if (last == *(std.br**)((byte*)self + 8))
			{
				acx(self, 1u);
			}
			source = (std.br*)((byte*)*(std.br**)self + index * 28);
		}
		else if (last == *(std.br**)((byte*)self + 8))
		{
			acx(self, 1u);
		}
		// Read again after acx, because the end pointer may have changed.
		std.br* dest = *(std.br**)((byte*)self + 4);
		// If acq throws, constructed stays false and the finally block calls only the no-op
		// placement delete. The exception then propagates before the end pointer moves, so the
		// vector's size does not change.
		bool constructed = false;
		try
		{
			if (dest != null)
			{
				*(int*)((byte*)dest + 20) = 7;
				*(int*)((byte*)dest + 16) = 0;
				*(char*)dest = '\0';
				acq(dest, source, 0u, uint.MaxValue);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(dest, dest);
			}
		}
		*(std.br**)((byte*)self + 4) = (std.br*)((byte*)*(std.br**)((byte*)self + 4) + 28);
	}

	[SpecialName]
	internal unsafe static std.cq* AssignNoOp(std.cq* self, std.cq* other)
	{
		return self;
	}

	/// <summary>
	/// Move assignment, skipped when self and _Right are the same. Self's old heap buffer is freed
	/// first. Then either the inline characters are copied, or the heap pointer changes owner and
	/// is nulled in _Right. Finally _Right is reset to the empty inline state, so its destructor
	/// frees nothing.
	/// </summary>
	internal unsafe static std.br* MoveAssignWideString(std.br* self, std.br* _Right)
	{
		if (self != _Right)
		{
			if (8u <= *(uint*)((byte*)self + 20))
			{
				delete(*(void**)self);
			}
			*(int*)((byte*)self + 20) = 7;
			*(int*)((byte*)self + 16) = 0;
			*(char*)self = '\0';
			// A capacity below 8 means _Right's text is inline and must be copied byte by byte:
			// length * 2 + 2 bytes, including the NUL. A 3-character string copies 8 bytes.
			if (*(uint*)((byte*)_Right + 20) < 8u)
			{
				memmove(self, _Right, (uint)(*(int*)((byte*)_Right + 16) * 2 + 2));
			}
			else
			{
				*(void**)self = *(void**)_Right;
				*(void**)_Right = null;
			}
			*(int*)((byte*)self + 16) = *(int*)((byte*)_Right + 16);
			*(int*)((byte*)self + 20) = *(int*)((byte*)_Right + 20);
			*(int*)((byte*)_Right + 20) = 7;
			*(int*)((byte*)_Right + 16) = 0;
			*(char*)_Right = '\0';
		}
		return self;
	}

	/// <summary>
	/// Measures _Ptr up to its NUL, then lets acq replace the contents with that many characters.
	/// </summary>
	internal unsafe static std.br* AssignFromChars(std.br* self, char* _Ptr)
	{
		char* end = _Ptr;
		while (*end != '\0')
		{
			end++;
		}
		uint length = (uint)(end - _Ptr);
		return acq(self, _Ptr, length);
	}

	/// <summary>
	/// This allocator has no state, so base construction and destruction do nothing.
	/// </summary>
	internal unsafe static std.dc* ConstructStringBase(std.dc* self, std.cs* _Al)
	{
		return self;
	}

	internal unsafe static void DestroyStringBase(std.dc* self)
	{
	}

	internal unsafe static std.cs* ConstructNoOp(std.cs* self)
	{
		return self;
	}

	[SpecialName]
	internal unsafe static std.cs* AssignNoOp(std.cs* self, std.cs* other)
	{
		return self;
	}

	/// <summary>
	/// True when _Ptr lies from the first element up to, but not including, the end pointer.
	/// PushBackCopy and PushBackMove make the same test inline to detect aliasing.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsInside(std.cp* self, std.br* _Ptr)
	{
		return _Ptr < *(std.br**)((byte*)self + 4) && *(std.br**)self <= _Ptr;
	}

	/// <summary>
	/// Releases everything. OrphanAll runs first, then each element is destroyed in 28-byte steps,
	/// freeing heap buffers where the capacity is 8 or more. The storage block is freed last. All
	/// three pointers are then nulled, so the vector is empty and can be tidied again safely.
	/// </summary>
	internal unsafe static void TidyVector(std.cp* self)
	{
		if (*(void**)self != null)
		{
			OrphanAll((std._Container_base0*)self);
			std.br* last = *(std.br**)((byte*)self + 4);
			for (std.br* item = *(std.br**)self; item != last; item = (std.br*)((byte*)item + 28))
			{
				if (8u <= *(uint*)((byte*)item + 20))
				{
					delete(*(void**)item);
				}
				*(int*)((byte*)item + 20) = 7;
				*(int*)((byte*)item + 16) = 0;
				*(char*)item = '\0';
			}
			delete(*(void**)self);
		}
		*(void**)self = null;
		*(void**)((byte*)self + 4) = null;
		*(void**)((byte*)self + 8) = null;
	}

	internal unsafe static void OrphanRange(std.cp* self, std.br* first, std.br* last)
	{
	}

	/// <summary>
	/// Sets the same three null pointers as ConstructVector. The allocator argument is not read.
	/// </summary>
	internal unsafe static std.dd* ConstructVectorBase(std.dd* self, std.cu* _Al)
	{
		*(void**)self = null;
		*(void**)((byte*)self + 4) = null;
		*(void**)((byte*)self + 8) = null;
		return self;
	}

	internal unsafe static void DestroyVectorBase(std.dd* self)
	{
	}

	internal unsafe static std.cu* ConstructNoOp(std.cu* self)
	{
		return self;
	}

	[SpecialName]
	internal unsafe static std.cu* AssignNoOp(std.cu* self, std.cu* other)
	{
		return self;
	}

	/// <summary>
	/// The empty state must be set before MoveAssignWideString runs, because that method reads
	/// self's capacity word to decide whether to free a buffer. Without it, the value in
	/// uninitialised memory would decide.
	/// </summary>
	internal unsafe static std.br* MoveConstructWideString(std.br* self, std.br* _Right)
	{
		*(int*)((byte*)self + 20) = 7;
		*(int*)((byte*)self + 16) = 0;
		*(char*)self = '\0';
		MoveAssignWideString(self, _Right);
		return self;
	}

	/// <summary>
	/// Copies all of _Right through acq with offset 0 and count uint.MaxValue, the same call used
	/// for copy construction.
	/// </summary>
	internal unsafe static std.br* AssignWideString(std.br* self, std.br* _Right)
	{
		return acq(self, _Right, 0u, uint.MaxValue);
	}

	internal unsafe static std.cs* GetAllocator(std.br* self, std.cs* result)
	{
		return result;
	}

	/// <summary>
	/// Stores the new length, then writes a NUL at that index. The NUL goes into the heap buffer
	/// when the capacity word is 8 or more and into the inline area otherwise, so _Newsize must not
	/// exceed the capacity.
	/// </summary>
	internal unsafe static void SetWideStringLength(std.br* self, uint _Newsize)
	{
		*(int*)((byte*)self + 16) = (int)_Newsize;
		char* data;
		if (8u <= *(uint*)((byte*)self + 20))
		{
			data = *(char**)self;
		}
		else
		{
			data = (char*)self;
		}
		data[_Newsize] = '\0';
	}

	/// <summary>
	/// count is not used; the buffer is released with free whatever its size.
	/// </summary>
	internal unsafe static void Deallocate(std.cs* self, char* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// Divides the byte distance from start to end of storage by 28. For example, 112 bytes of
	/// storage give 4 slots.
	/// </summary>
	internal unsafe static uint VectorCapacity(std.cp* self)
	{
		return (uint)(((byte*)*(std.br**)((byte*)self + 8) - (byte*)*(std.br**)self) / 28);
	}

	internal unsafe static uint VectorSize(std.cp* self)
	{
		return (uint)(((byte*)*(std.br**)((byte*)self + 4) - (byte*)*(std.br**)self) / 28);
	}

	/// <summary>
	/// 153391689 is uint.MaxValue divided by 28, rounded down. It is the most 28-byte elements
	/// whose total byte size still fits in a 32-bit count.
	/// </summary>
	internal unsafe static uint VectorMaxSize(std.cp* self)
	{
		return 153391689u;
	}

	/// <summary>
	/// Destroys each element from _First up to, but not including, _Last, without freeing the
	/// range's storage. The DestroyRange overloads below do the same work.
	/// </summary>
	internal unsafe static void DestroyRange(std.cp* self, std.br* _First, std.br* _Last)
	{
		for (std.br* item = _First; item != _Last; item = (std.br*)((byte*)item + 28))
		{
			if (8u <= *(uint*)((byte*)item + 20))
			{
				delete(*(void**)item);
			}
			*(int*)((byte*)item + 20) = 7;
			*(int*)((byte*)item + 16) = 0;
			*(char*)item = '\0';
		}
	}

	/// <summary>
	/// Grows capacity by half, or uses the requested count when that is larger. Example: capacity
	/// 10 gives 10 + 5 = 15, but a request for 20 returns 20.
	/// </summary>
	internal unsafe static uint CalculateGrowth(std.cp* self, uint _Count)
	{
		uint capacity = (uint)(((byte*)*(std.br**)((byte*)self + 8) - (byte*)*(std.br**)self) / 28);
		uint half = capacity >> 1;
		uint grown;
		// Written as a subtraction so the check itself cannot overflow. If adding half would pass
		// 153391689, grown becomes 0 and the request alone decides.
		if (153391689u - half < capacity)
		{
			grown = 0u;
		}
		else
		{
			grown = half + capacity;
		}
		if (grown < _Count)
		{
			grown = _Count;
		}
		return grown;
	}

	internal unsafe static void Deallocate(std.cu* self, std.br* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	internal unsafe static std.br* CopyAssignWideString(std.br* self, std.br* _Right)
	{
		return acq(self, _Right, 0u, uint.MaxValue);
	}

	/// <summary>
	/// 2147483646 is one less than int.MaxValue, the limit AllocatorMaxSize reports for this
	/// character allocator.
	/// </summary>
	internal unsafe static uint WideStringMaxSize(std.br* self)
	{
		return 2147483646u;
	}

	/// <summary>
	/// Tests whether _Ptr points into the current text, from data up to data plus length. The heap
	/// or inline buffer is chosen by the capacity word, and null is never inside.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsInside(std.br* self, char* _Ptr)
	{
		if (_Ptr != null)
		{
			char* data;
			if (8u <= *(uint*)((byte*)self + 20))
			{
				data = *(char**)self;
			}
			else
			{
				data = (char*)self;
			}
			if (_Ptr >= data && data + *(int*)((byte*)self + 16) > _Ptr)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Passes the element count to aej with a 0 second argument.
	/// </summary>
	internal unsafe static std.br* Allocate(std.cu* self, uint _Count)
	{
		return aej(_Count, 0);
	}

	internal unsafe static uint AllocatorMaxSize(std.cu* self)
	{
		return 153391689u;
	}

	internal unsafe static char* Allocate(std.cs* self, uint _Count)
	{
		return aek(_Count, 0);
	}

	internal unsafe static uint AllocatorMaxSize(std.cs* self)
	{
		return int.MaxValue;
	}

	internal unsafe static std.br* ForwardValue(std.br* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Copy-constructs a string in place at _Pdest: empty inline state, then acq copies all of
	/// _Src, and a null destination is skipped. On failure only the no-op placement delete runs and
	/// the exception continues. ConstructCopyAt, ConstructElement, ConstructElementAt and
	/// ConstructInPlace follow the same steps.
	/// </summary>
	internal unsafe static void ConstructCopy(std.cu* _Alval, std.br* _Pdest, std.br* _Src)
	{
		bool constructed = false;
		try
		{
			if (_Pdest != null)
			{
				*(int*)((byte*)_Pdest + 20) = 7;
				*(int*)((byte*)_Pdest + 16) = 0;
				*(char*)_Pdest = '\0';
				acq(_Pdest, _Src, 0u, uint.MaxValue);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Pdest, _Pdest);
			}
		}
	}

	internal unsafe static void ConstructCopyAt(std.cu* _Alval, std.br* _Pdest, std.br* _Src)
	{
		bool constructed = false;
		try
		{
			if (_Pdest != null)
			{
				*(int*)((byte*)_Pdest + 20) = 7;
				*(int*)((byte*)_Pdest + 16) = 0;
				*(char*)_Pdest = '\0';
				acq(_Pdest, _Src, 0u, uint.MaxValue);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Pdest, _Pdest);
			}
		}
	}

	/// <summary>
	/// These allocators carry no state, so this always returns false and AllocatorsEqual always
	/// returns true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AllocatorsDiffer(std.cs* _Left, std.cs* _Right)
	{
		return false;
	}

	internal unsafe static std.cs* ForwardValue(std.cs* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.br* MoveValue(std.br* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Copies from _First up to _Last into raw storage at _Ptr through aeu. It passes the allocator
	/// found 12 bytes into the vector, just after its three pointers.
	/// </summary>
	internal unsafe static std.br* UninitializedCopy(std.cp* self, std.br* _First, std.br* _Last, std.br* _Ptr)
	{
		std._Nonscalar_ptr_iterator_tag category = default(std._Nonscalar_ptr_iterator_tag);
		return aeu(_First, _Last, _Ptr, (std.cu*)((byte*)self + 12), 0, category);
	}

	internal unsafe static void DestroyRange(std.br* _First, std.br* _Last, std.cu* _Al)
	{
		for (std.br* item = _First; item != _Last; item = (std.br*)((byte*)item + 28))
		{
			if (8u <= *(uint*)((byte*)item + 20))
			{
				delete(*(void**)item);
			}
			*(int*)((byte*)item + 20) = 7;
			*(int*)((byte*)item + 16) = 0;
			*(char*)item = '\0';
		}
	}

	internal unsafe static void ConstructElement(std.cu* self, std.br* _Ptr, std.br* _Val)
	{
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)((byte*)_Ptr + 20) = 7;
				*(int*)((byte*)_Ptr + 16) = 0;
				*(char*)_Ptr = '\0';
				acq(_Ptr, _Val, 0u, uint.MaxValue);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	internal unsafe static std.br* ForwardArgument(std.br* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void ConstructElementAt(std.cu* self, std.br* _Ptr, std.br* _Val)
	{
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)((byte*)_Ptr + 20) = 7;
				*(int*)((byte*)_Ptr + 16) = 0;
				*(char*)_Ptr = '\0';
				acq(_Ptr, _Val, 0u, uint.MaxValue);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	internal unsafe static std.br* MoveArgument(std.br* _Arg)
	{
		return _Arg;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AllocatorsEqual(std.cs* left, std.cs* right)
	{
		return true;
	}

	internal unsafe static std.br* UninitializedCopy(std.br* _First, std.br* _Last, std.br* _Dest, std.cu* _Al)
	{
		std._Nonscalar_ptr_iterator_tag category = default(std._Nonscalar_ptr_iterator_tag);
		return aeu(_First, _Last, _Dest, _Al, 0, category);
	}

	internal unsafe static std._Nonscalar_ptr_iterator_tag IteratorCategory(std.br* first, std.br* last)
	{
		return default(std._Nonscalar_ptr_iterator_tag);
	}

	internal unsafe static void DestroyRange(std.br* _First, std.br* _Last, std.cu* _Al, std._Nonscalar_ptr_iterator_tag category)
	{
		for (; _First != _Last; _First = (std.br*)((byte*)_First + 28))
		{
			if (8u <= *(uint*)((byte*)_First + 20))
			{
				delete(*(void**)_First);
			}
			*(int*)((byte*)_First + 20) = 7;
			*(int*)((byte*)_First + 16) = 0;
			*(char*)_First = '\0';
		}
	}

	internal unsafe static void ConstructInPlace(std.br* _Ptr, std.br* _Val)
	{
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)((byte*)_Ptr + 20) = 7;
				*(int*)((byte*)_Ptr + 16) = 0;
				*(char*)_Ptr = '\0';
				acq(_Ptr, _Val, 0u, uint.MaxValue);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	internal unsafe static std.br* ValueTypeOf(std.br* self)
	{
		return null;
	}

	/// <summary>
	/// Destroys in place: frees the heap buffer if there is one and resets to empty, without
	/// releasing the slot's memory. DestroyAt and DestroyValue are identical.
	/// </summary>
	internal unsafe static void DestroyElement(std.cu* _Alval, std.br* _Pdest)
	{
		if (8u <= *(uint*)((byte*)_Pdest + 20))
		{
			delete(*(void**)_Pdest);
		}
		*(int*)((byte*)_Pdest + 20) = 7;
		*(int*)((byte*)_Pdest + 16) = 0;
		*(char*)_Pdest = '\0';
	}

	internal unsafe static void DestroyAt(std.cu* self, std.br* _Ptr)
	{
		if (8u <= *(uint*)((byte*)_Ptr + 20))
		{
			delete(*(void**)_Ptr);
		}
		*(int*)((byte*)_Ptr + 20) = 7;
		*(int*)((byte*)_Ptr + 16) = 0;
		*(char*)_Ptr = '\0';
	}

	/// <summary>
	/// Like ConstructCopy, except that the contents are moved out of _Src through
	/// MoveAssignWideString, leaving _Src empty. ConstructElementMoved does the same.
	/// </summary>
	internal unsafe static void ConstructMoved(std.cu* _Alval, std.br* _Pdest, std.br* _Src)
	{
		bool constructed = false;
		try
		{
			if (_Pdest != null)
			{
				*(int*)((byte*)_Pdest + 20) = 7;
				*(int*)((byte*)_Pdest + 16) = 0;
				*(char*)_Pdest = '\0';
				MoveAssignWideString(_Pdest, _Src);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Pdest, _Pdest);
			}
		}
	}

	internal unsafe static void DestroyValue(std.br* _Ptr)
	{
		if (8u <= *(uint*)((byte*)_Ptr + 20))
		{
			delete(*(void**)_Ptr);
		}
		*(int*)((byte*)_Ptr + 20) = 7;
		*(int*)((byte*)_Ptr + 16) = 0;
		*(char*)_Ptr = '\0';
	}

	/// <summary>
	/// Destroys the string's contents, then also frees self when bit 0 of flags is set. With flags
	/// 0, only the contents are released.
	/// </summary>
	internal unsafe static void* DeleteWideString(std.br* self, uint flags)
	{
		if (8u <= *(uint*)((byte*)self + 20))
		{
			delete(*(void**)self);
		}
		*(int*)((byte*)self + 20) = 7;
		*(int*)((byte*)self + 16) = 0;
		*(char*)self = '\0';
		if ((flags & 1u) != 0u)
		{
			delete(self);
		}
		return self;
	}

	internal unsafe static void ConstructElementMoved(std.cu* self, std.br* _Ptr, std.br* _Val)
	{
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				*(int*)((byte*)_Ptr + 20) = 7;
				*(int*)((byte*)_Ptr + 16) = 0;
				*(char*)_Ptr = '\0';
				MoveAssignWideString(_Ptr, _Val);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	/// <summary>
	/// Scans exactly _N characters and does not stop at a NUL. Returns the first match, or null.
	/// </summary>
	internal unsafe static char* wmemchr(char* _S, [MarshalAs(UnmanagedType.U2)] char _C, uint _N)
	{
		for (; 0u < _N; _N--, _S++)
		{
			if (*_S == _C)
			{
				return _S;
			}
		}
		return null;
	}

	/// <summary>
	/// Compares the characters as unsigned 16-bit values and returns only -1, 0 or 1, never the
	/// difference. For example, 'a' against 'b' gives -1.
	/// </summary>
	internal unsafe static int wmemcmp(char* _S1, char* _S2, uint _N)
	{
		for (; 0u < _N; _N--, _S1++, _S2++)
		{
			if (*_S1 != *_S2)
			{
				return *_S1 < *_S2 ? -1 : 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Follows the same rule as wmemcmp. FindWideString uses it to confirm a candidate match.
	/// </summary>
	internal unsafe static int WideCompare(char* _First1, char* _First2, uint _Count)
	{
		for (; 0u < _Count; _Count--, _First1++, _First2++)
		{
			if (*_First1 != *_First2)
			{
				return *_First1 < *_First2 ? -1 : 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Looks for the single character *_Ch within the first _Count characters. FindWideString
	/// passes the pattern's first character here.
	/// </summary>
	internal unsafe static char* WideFind(char* _First, uint _Count, char* _Ch)
	{
		if (0u < _Count)
		{
			char value = *_Ch;
			for (; 0u < _Count; _Count--, _First++)
			{
				if (*_First == value)
				{
					return _First;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Counts bytes up to the first zero byte.
	/// </summary>
	internal unsafe static uint NarrowLength(sbyte* _First)
	{
		sbyte* end = _First;
		while (*end != 0)
		{
			end++;
		}
		return (uint)(end - _First);
	}

	internal unsafe static sbyte* NarrowCopy(sbyte* _First1, sbyte* _First2, uint _Count)
	{
		return (sbyte*)memmove(_First1, _First2, _Count);
	}

	internal unsafe static void NarrowAssign(sbyte* _Left, sbyte* _Right)
	{
		*_Left = *_Right;
	}

	internal unsafe static void AdoptIterator(std._Iterator_base0* self, void* parent)
	{
	}

	/// <summary>
	/// Hands out the frame buffer stored 24 bytes into opaque, both as the plane pointer and as the
	/// return value. UnlockVideo does nothing, so the same buffer is reused for every frame.
	/// </summary>
	internal unsafe static void* LockVideo(void* opaque, void** plane)
	{
		*plane = *(void**)((byte*)opaque + 24);
		return *(void**)((byte*)opaque + 24);
	}

	internal unsafe static void UnlockVideo(void* opaque, void* picture, void** plane)
	{
	}

	/// <summary>
	/// Treats p_user_data as the VLCPlayerHolder and passes it, with the event, to ajk.
	/// </summary>
	internal unsafe static void HandleEvent(libvlc_event_t* p_event, void* p_user_data)
	{
		ajk((VLCPlayerHolder*)p_user_data, p_event);
	}

	/// <summary>
	/// 3 is CP_THREAD_ACP, the Windows code page value meaning the calling thread's ANSI code page.
	/// </summary>
	internal static uint ThreadCodePage()
	{
		return 3u;
	}

	/// <summary>
	/// Stores the HRESULT as the only field, at offset 0.
	/// </summary>
	internal unsafe static CAtlException* ConstructAtlException(CAtlException* self, int hr)
	{
		*(int*)self = hr;
		return self;
	}

	/// <summary>
	/// Converts the thread's last Win32 error with HRESULT_FROM_WIN32 and passes it to afu. The
	/// conversion routines call this when a conversion cannot be completed.
	/// </summary>
	internal static void ThrowLastWin32Error()
	{
		uint error = GetLastError();
		afu(HRESULT_FROM_WIN32(error));
	}

	/// <summary>
	/// Always reports 0 after deleting the critical section.
	/// </summary>
	internal unsafe static int TermCriticalSection(CComCriticalSection* self)
	{
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)self);
		return 0;
	}

	/// <summary>
	/// Duplicates the source BSTR by byte length rather than by characters, so embedded NULs and
	/// odd byte counts survive. A null source gives a null copy with no error. If the source is
	/// non-null but the copy comes back null, afu receives E_OUTOFMEMORY.
	/// </summary>
	[SpecialName]
	internal unsafe static CComBSTR* CopyBstr(CComBSTR* self, CComBSTR* src)
	{
		char* source = *(char**)src;
		char* copy;
		if (source == null)
		{
			copy = null;
		}
		else
		{
			copy = SysAllocStringByteLen((sbyte*)source, SysStringByteLen(source));
		}
		*(char**)self = copy;
		if (*(char**)src != null && copy == null)
		{
			afu(unchecked((int)0x8007000E));
		}
		return self;
	}

	/// <summary>
	/// Returns a new BSTR owned by the caller, or null for a null source. An allocation failure is
	/// not reported here.
	/// </summary>
	internal unsafe static char* CopyBstrString(CComBSTR* self)
	{
		char* source = *(char**)self;
		if (source == null)
		{
			return null;
		}
		return SysAllocStringByteLen((sbyte*)source, SysStringByteLen(source));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsBstrNull(CComBSTR* self)
	{
		return *(char**)self == null;
	}

	/// <summary>
	/// vt is set to VT_EMPTY (0) first because VariantCopy clears the destination before copying,
	/// and clearing uninitialised memory could free garbage. On failure the variant becomes
	/// VT_ERROR (10) with the HRESULT at offset 8, and the HRESULT then goes to afu.
	/// </summary>
	[SpecialName]
	internal unsafe static CComVariant* CopyVariant(CComVariant* self, CComVariant* varSrc)
	{
		*(ushort*)self = 0;
		int hr = VariantCopy((tagVARIANT*)self, (tagVARIANT*)varSrc);
		if (hr < 0)
		{
			*(ushort*)self = 10;
			*(int*)((byte*)self + 8) = hr;
			afu(hr);
		}
		return self;
	}

	/// <summary>
	/// Returns VariantCopy's HRESULT unchecked. Unlike CopyVariant, self must already hold a valid
	/// variant, because VariantCopy clears it first.
	/// </summary>
	internal unsafe static int CopyVariantFrom(CComVariant* self, tagVARIANT* pSrc)
	{
		return VariantCopy((tagVARIANT*)self, pSrc);
	}

	/// <summary>
	/// Handles failure the same way as CopyVariant, but does not reset vt beforehand.
	/// </summary>
	internal unsafe static void CopyVariantOrThrow(CComVariant* self, tagVARIANT* pSrc)
	{
		int hr = VariantCopy((tagVARIANT*)self, pSrc);
		if (hr < 0)
		{
			*(ushort*)self = 10;
			*(int*)((byte*)self + 8) = hr;
			afu(hr);
		}
	}

	/// <summary>
	/// Transfers ownership. The source is nulled and self takes the handle, so only self holds it
	/// afterwards.
	/// </summary>
	[SpecialName]
	internal unsafe static CHandle* MoveHandle(CHandle* self, CHandle* h)
	{
		void* handle = *(void**)h;
		*(void**)h = null;
		*(void**)self = handle;
		return self;
	}

	internal unsafe static void AttachHandle(CHandle* self, void* h)
	{
		*(void**)self = h;
	}

	/// <summary>
	/// Returns the handle and forgets it, so the caller now owns it.
	/// </summary>
	internal unsafe static void* DetachHandle(CHandle* self)
	{
		void* handle = *(void**)self;
		*(void**)self = null;
		return handle;
	}

	internal unsafe static CAtlReleaseManagedClassFactories* ConstructReleaseFactories(CAtlReleaseManagedClassFactories* self)
	{
		return self;
	}

	/// <summary>
	/// Passes the address of aht to _atexit_m.
	/// </summary>
	internal unsafe static void RegisterReleaseFactories()
	{
		_atexit_m(&aht);
	}

	/// <summary>
	/// Takes the key handle from key and clears key's handle and its two words at offsets 4 and 8.
	/// Self receives the handle with those two words zeroed, not copied.
	/// </summary>
	[SpecialName]
	internal unsafe static CRegKey* MoveRegKey(CRegKey* self, CRegKey* key)
	{
		HKEY__* handle = *(HKEY__**)key;
		*(void**)key = null;
		*(int*)((byte*)key + 4) = 0;
		*(int*)((byte*)key + 8) = 0;
		*(HKEY__**)self = handle;
		*(int*)((byte*)self + 4) = 0;
		*(int*)((byte*)self + 8) = 0;
		return self;
	}

	/// <summary>
	/// Returns the handle and clears the object, including the words at offsets 4 and 8. The caller
	/// now owns the handle.
	/// </summary>
	internal unsafe static HKEY__* DetachRegKey(CRegKey* self)
	{
		HKEY__* handle = *(HKEY__**)self;
		*(void**)self = null;
		*(int*)((byte*)self + 4) = 0;
		*(int*)((byte*)self + 8) = 0;
		return handle;
	}

	internal unsafe static void AttachRegKey(CRegKey* self, HKEY__* hKey)
	{
		*(HKEY__**)self = hKey;
		*(int*)((byte*)self + 4) = 0;
		*(int*)((byte*)self + 8) = 0;
	}

	/// <summary>
	/// Releases the libvlc objects in this order: list player (offset 12), media list (16), media
	/// player (8), and the instance (4) last. Each slot is nulled after release, so a second call
	/// releases nothing, and the other methods then treat the player as gone.
	/// </summary>
	internal unsafe static void ReleasePlayer(VLCPlayerHolder* holder)
	{
		libvlc_media_list_player_t* listPlayer = *(libvlc_media_list_player_t**)((byte*)holder + 12);
		if (listPlayer != null)
		{
			libvlc_media_list_player_release(listPlayer);
			*(void**)((byte*)holder + 12) = null;
		}
		libvlc_media_list_t* mediaList = *(libvlc_media_list_t**)((byte*)holder + 16);
		if (mediaList != null)
		{
			libvlc_media_list_release(mediaList);
			*(void**)((byte*)holder + 16) = null;
		}
		libvlc_media_player_t* player = *(libvlc_media_player_t**)((byte*)holder + 8);
		if (player != null)
		{
			libvlc_media_player_release(player);
			*(void**)((byte*)holder + 8) = null;
		}
		libvlc_instance_t* instance = *(libvlc_instance_t**)((byte*)holder + 4);
		if (instance != null)
		{
			libvlc_release(instance);
			*(void**)((byte*)holder + 4) = null;
		}
	}

	/// <summary>
	/// Returns E_FAIL when there is no list player. Otherwise it requests a stop and blocks the
	/// caller, polling every 10 ms, until the list player reports it is no longer playing. It
	/// returns only after playback has actually halted.
	/// </summary>
	internal unsafe static int Stop(VLCPlayerHolder* holder)
	{
		libvlc_media_list_player_t* listPlayer = *(libvlc_media_list_player_t**)((byte*)holder + 12);
		if (listPlayer == null)
		{
			return unchecked((int)0x80004005);
		}
		libvlc_media_list_player_stop(listPlayer);
		while (libvlc_media_list_player_is_playing(*(libvlc_media_list_player_t**)((byte*)holder + 12)) != 0)
		{
			Sleep(10u);
		}
		return 0;
	}

	/// <summary>
	/// Pause, Next and Previous each forward to the list player and return 0, or E_FAIL when it is
	/// absent. The results libvlc returns for next and previous are discarded.
	/// </summary>
	internal unsafe static int Pause(VLCPlayerHolder* holder)
	{
		libvlc_media_list_player_t* listPlayer = *(libvlc_media_list_player_t**)((byte*)holder + 12);
		if (listPlayer == null)
		{
			return unchecked((int)0x80004005);
		}
		libvlc_media_list_player_pause(listPlayer);
		return 0;
	}

	internal unsafe static int Next(VLCPlayerHolder* holder)
	{
		libvlc_media_list_player_t* listPlayer = *(libvlc_media_list_player_t**)((byte*)holder + 12);
		if (listPlayer == null)
		{
			return unchecked((int)0x80004005);
		}
		libvlc_media_list_player_next(listPlayer);
		return 0;
	}

	internal unsafe static int Previous(VLCPlayerHolder* holder)
	{
		libvlc_media_list_player_t* listPlayer = *(libvlc_media_list_player_t**)((byte*)holder + 12);
		if (listPlayer == null)
		{
			return unchecked((int)0x80004005);
		}
		libvlc_media_list_player_previous(listPlayer);
		return 0;
	}

	/// <summary>
	/// For this call and the time and position calls below, a non-null list player at offset 12 is
	/// the precondition. The query itself goes to the media player at offset 8.
	/// </summary>
	internal unsafe static int GetLength(VLCPlayerHolder* holder, long* dur)
	{
		if (*(void**)((byte*)holder + 12) == null)
		{
			return unchecked((int)0x80004005);
		}
		*dur = libvlc_media_player_get_length(*(libvlc_media_player_t**)((byte*)holder + 8));
		return 0;
	}

	internal unsafe static int GetTime(VLCPlayerHolder* holder, long* t)
	{
		if (*(void**)((byte*)holder + 12) == null)
		{
			return unchecked((int)0x80004005);
		}
		*t = libvlc_media_player_get_time(*(libvlc_media_player_t**)((byte*)holder + 8));
		return 0;
	}

	internal unsafe static int SetTime(VLCPlayerHolder* holder, long t)
	{
		if (*(void**)((byte*)holder + 12) == null)
		{
			return unchecked((int)0x80004005);
		}
		libvlc_media_player_set_time(*(libvlc_media_player_t**)((byte*)holder + 8), t);
		return 0;
	}

	/// <summary>
	/// libvlc reports position as a fraction, which is scaled to a whole percentage and truncated;
	/// for example, 0.257 becomes 25.
	/// </summary>
	internal unsafe static int GetPosition(VLCPlayerHolder* holder, long* pos)
	{
		if (*(void**)((byte*)holder + 12) == null)
		{
			return unchecked((int)0x80004005);
		}
		*pos = (long)(libvlc_media_player_get_position(*(libvlc_media_player_t**)((byte*)holder + 8)) * 100d);
		return 0;
	}

	/// <summary>
	/// The reverse mapping: 40 becomes 0.4. Values outside 0 to 100 are passed on without clamping.
	/// </summary>
	internal unsafe static int SetPosition(VLCPlayerHolder* holder, long pos)
	{
		if (*(void**)((byte*)holder + 12) == null)
		{
			return unchecked((int)0x80004005);
		}
		libvlc_media_player_set_position(*(libvlc_media_player_t**)((byte*)holder + 8), (float)(pos / 100d));
		return 0;
	}

	/// <summary>
	/// Unlike its neighbours, this checks the media player itself, and returns 0 when there is
	/// none.
	/// </summary>
	internal unsafe static int GetState(VLCPlayerHolder* holder)
	{
		libvlc_media_player_t* player = *(libvlc_media_player_t**)((byte*)holder + 8);
		if (player == null)
		{
			return 0;
		}
		return (int)libvlc_media_player_get_state(player);
	}

	/// <summary>
	/// The last volume set is cached at offset 20. Asking for that same value returns 0 at once
	/// without calling libvlc, even when no player exists. The cache changes only after libvlc has
	/// been called.
	/// </summary>
	internal unsafe static int SetVolume(VLCPlayerHolder* holder, int val)
	{
		if (*(int*)((byte*)holder + 20) == val)
		{
			return 0;
		}
		if (*(void**)((byte*)holder + 12) != null)
		{
			libvlc_media_player_t* player = *(libvlc_media_player_t**)((byte*)holder + 8);
			if (player != null)
			{
				libvlc_audio_set_volume(player, val);
				*(int*)((byte*)holder + 20) = val;
				return 0;
			}
		}
		return unchecked((int)0x80004005);
	}

	/// <summary>
	/// Reads the live volume from libvlc, not the cached value at offset 20.
	/// </summary>
	internal unsafe static int GetVolume(VLCPlayerHolder* holder, int* val)
	{
		if (*(void**)((byte*)holder + 12) != null)
		{
			libvlc_media_player_t* player = *(libvlc_media_player_t**)((byte*)holder + 8);
			if (player != null)
			{
				*val = libvlc_audio_get_volume(player);
				return 0;
			}
		}
		return unchecked((int)0x80004005);
	}

	internal unsafe static int SetMute(VLCPlayerHolder* holder, int mute)
	{
		if (*(void**)((byte*)holder + 12) != null)
		{
			libvlc_media_player_t* player = *(libvlc_media_player_t**)((byte*)holder + 8);
			if (player != null)
			{
				libvlc_audio_set_mute(player, mute);
				return 0;
			}
		}
		return unchecked((int)0x80004005);
	}

	/// <summary>
	/// Returns 0 both for an empty list and for a holder with no list player.
	/// </summary>
	internal unsafe static int GetCount(VLCPlayerHolder* holder)
	{
		if (*(void**)((byte*)holder + 12) == null)
		{
			return 0;
		}
		return libvlc_media_list_count(*(libvlc_media_list_t**)((byte*)holder + 16));
	}

	/// <summary>
	/// mode is cast straight to libvlc_playback_mode_t with no range check. With no list player
	/// nothing happens, and 0 is still returned.
	/// </summary>
	internal unsafe static int SetPlaybackMode(VLCPlayerHolder* holder, int mode)
	{
		libvlc_media_list_player_t* listPlayer = *(libvlc_media_list_player_t**)((byte*)holder + 12);
		if (listPlayer != null)
		{
			libvlc_media_list_player_set_playback_mode(listPlayer, (libvlc_playback_mode_t)mode);
		}
		return 0;
	}

	/// <summary>
	/// The list stays locked from lookup to removal, so the index refers to the same item in both
	/// calls. An index with no item leaves the list unchanged.
	/// </summary>
	internal unsafe static void RemoveAt(VLCPlayerHolder* holder, int pos)
	{
		if (*(void**)((byte*)holder + 12) != null)
		{
			libvlc_media_list_t* mediaList = *(libvlc_media_list_t**)((byte*)holder + 16);
			libvlc_media_list_lock(mediaList);
			libvlc_media_t* media = libvlc_media_list_item_at_index(*(libvlc_media_list_t**)((byte*)holder + 16), pos);
			if (media != null)
			{
				// The lookup retains the item; release that reference before removing it.
				libvlc_media_release(media);
				libvlc_media_list_remove_index(*(libvlc_media_list_t**)((byte*)holder + 16), pos);
			}
			libvlc_media_list_unlock(*(libvlc_media_list_t**)((byte*)holder + 16));
		}
	}

	/// <summary>
	/// Returns -1 when there is no list player; otherwise it returns libvlc's own result for
	/// setting the delay.
	/// </summary>
	internal unsafe static int SetAudioDelay(VLCPlayerHolder* holder, long delay)
	{
		if (*(void**)((byte*)holder + 12) == null)
		{
			return -1;
		}
		return libvlc_audio_set_delay(*(libvlc_media_player_t**)((byte*)holder + 8), delay);
	}

	internal unsafe static long GetAudioDelay(VLCPlayerHolder* holder)
	{
		if (*(void**)((byte*)holder + 12) == null)
		{
			return 0L;
		}
		return libvlc_audio_get_delay(*(libvlc_media_player_t**)((byte*)holder + 8));
	}

	/// <summary>
	/// Same contract as LockVideo, but reads the buffer from offset 24 of the holder.
	/// </summary>
	internal unsafe static void* LockFrame(VLCPlayerHolder* holder, void** plane)
	{
		*plane = *(void**)((byte*)holder + 24);
		return *(void**)((byte*)holder + 24);
	}

	internal unsafe static void UnlockFrame(VLCPlayerHolder* holder, void* picture, void** plane)
	{
	}

	/// <summary>
	/// PlayAudioSamples ignores its samples and returns null. SetupAudio returns -1. CleanupAudio
	/// does nothing, and SetAudioVolume only returns 0.
	/// </summary>
	internal unsafe static void* PlayAudioSamples(VLCPlayerHolder* holder, void* data, uint count, long pts)
	{
		return null;
	}

	internal unsafe static int SetupAudio(VLCPlayerHolder* holder, sbyte* format, uint* rate, uint* channels)
	{
		return -1;
	}

	internal unsafe static void CleanupAudio(VLCPlayerHolder* holder)
	{
	}

	internal unsafe static int SetAudioVolume(VLCPlayerHolder* holder, float vol, [MarshalAs(UnmanagedType.U1)] bool mute)
	{
		return 0;
	}

	/// <summary>
	/// Narrow counterpart of the wide string, with 16 inline bytes. The empty state has capacity
	/// 15, and the first word becomes a heap pointer once the capacity word reaches 16. The source
	/// is measured to its zero byte and copied by akg.
	/// </summary>
	internal unsafe static std.bh* ConstructNarrowString(std.bh* self, sbyte* _Ptr)
	{
		*(int*)((byte*)self + 20) = 15;
		*(int*)((byte*)self + 16) = 0;
		*(sbyte*)self = 0;
		sbyte* end = _Ptr;
		while (*end != 0)
		{
			end++;
		}
		uint length = (uint)(end - _Ptr);
		akg(self, _Ptr, length);
		return self;
	}

	/// <summary>
	/// Frees only a heap buffer (capacity 16 or more), then returns to the empty inline state.
	/// </summary>
	internal unsafe static void DestroyNarrowString(std.bh* self)
	{
		if (16u <= *(uint*)((byte*)self + 20))
		{
			delete(*(void**)self);
		}
		*(int*)((byte*)self + 20) = 15;
		*(int*)((byte*)self + 16) = 0;
		*(sbyte*)self = 0;
	}

	internal unsafe static uint NarrowStringSize(std.bh* self)
	{
		return *(uint*)((byte*)self + 16);
	}

	/// <summary>
	/// Sets up the empty inline state only; nothing is allocated.
	/// </summary>
	internal unsafe static std.br* ConstructWideString(std.br* self)
	{
		*(int*)((byte*)self + 20) = 7;
		*(int*)((byte*)self + 16) = 0;
		*(char*)self = '\0';
		return self;
	}

	internal unsafe static std.br* AssignWideString(std.br* self, char* _Ptr)
	{
		char* end = _Ptr;
		while (*end != '\0')
		{
			end++;
		}
		uint length = (uint)(end - _Ptr);
		return acq(self, _Ptr, length);
	}

	/// <summary>
	/// Inserts all of _Right at offset _Off through ajp.
	/// </summary>
	internal unsafe static std.br* InsertWideString(std.br* self, uint _Off, std.br* _Right)
	{
		return ajp(self, _Off, _Right, 0u, uint.MaxValue);
	}

	internal unsafe static uint WideStringLength(std.br* self)
	{
		return *(uint*)((byte*)self + 16);
	}

	/// <summary>
	/// Checks only the length word at offset 16.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsWideStringEmpty(std.br* self)
	{
		return *(int*)((byte*)self + 16) == 0;
	}

	/// <summary>
	/// Chooses _Right's heap or inline buffer by its capacity word, then searches for _Right's full
	/// length starting at _Off.
	/// </summary>
	internal unsafe static uint FindWideString(std.br* self, std.br* _Right, uint _Off)
	{
		char* data;
		uint count = *(uint*)((byte*)_Right + 16);
		if (8u <= *(uint*)((byte*)_Right + 20))
		{
			data = *(char**)_Right;
		}
		else
		{
			data = (char*)_Right;
		}
		return FindWideString(self, data, _Off, count);
	}

	/// <summary>
	/// Points the buffer pointer at the inline area that starts at offset 4 before converting, so
	/// short strings need no allocation. InitNarrowConversion may replace it with a heap buffer.
	/// </summary>
	internal unsafe static jc* ConstructNarrowConversion(jc* self, char* psz, uint nCodePage)
	{
		*(sbyte**)self = (sbyte*)((byte*)self + 4);
		InitNarrowConversion(self, psz, nCodePage);
		return self;
	}

	/// <summary>
	/// Frees only a heap buffer, since the inline area belongs to the object itself.
	/// </summary>
	internal unsafe static void DestroyNarrowConversion(jc* self)
	{
		sbyte* buffer = *(sbyte**)self;
		if (buffer != (sbyte*)((byte*)self + 4))
		{
			free(buffer);
		}
	}

	/// <summary>
	/// Null when the source string was null.
	/// </summary>
	internal unsafe static sbyte* NarrowConversionValue(jc* self)
	{
		return *(sbyte**)self;
	}

	/// <summary>
	/// Wide counterpart, where the inline area at offset 4 is treated as 128 characters.
	/// </summary>
	internal unsafe static jd* ConstructWideConversion(jd* self, sbyte* psz, uint nCodePage)
	{
		*(char**)self = (char*)((byte*)self + 4);
		InitWideConversion(self, psz, nCodePage);
		return self;
	}

	internal unsafe static void DestroyWideConversion(jd* self)
	{
		char* buffer = *(char**)self;
		if (buffer != (char*)((byte*)self + 4))
		{
			free(buffer);
		}
	}

	internal unsafe static char* WideConversionValue(jd* self)
	{
		return *(char**)self;
	}

	/// <summary>
	/// Move construction. Self starts empty, so TidyVector frees nothing. The container bases are
	/// swapped, self takes _Right's three pointers, and _Right is left empty.
	/// </summary>
	internal unsafe static std.cp* ConstructVector(std.cp* self, std.cp* _Right)
	{
		*(void**)self = null;
		*(void**)((byte*)self + 4) = null;
		*(void**)((byte*)self + 8) = null;
		if (self != _Right)
		{
			TidyVector(self);
			SwapAll((std._Container_base0*)self, (std._Container_base0*)_Right);
			*(void**)self = *(void**)_Right;
			*(void**)((byte*)self + 4) = *(void**)((byte*)_Right + 4);
			*(void**)((byte*)self + 8) = *(void**)((byte*)_Right + 8);
			*(void**)_Right = null;
			*(void**)((byte*)_Right + 4) = null;
			*(void**)((byte*)_Right + 8) = null;
		}
		return self;
	}

	/// <summary>
	/// Handles slots and aliasing the same way as PushBackCopy, but the element is moved out of
	/// source, leaving it empty.
	/// </summary>
	internal unsafe static void PushBackMove(std.cp* self, std.br* _Val)
	{
		std.br* last = *(std.br**)((byte*)self + 4);
		std.br* source = _Val;
		if (_Val < last && *(std.br**)self <= _Val)
		{
			long index = ((byte*)_Val - (byte*)*(std.br**)self) / 28;
			if (last == *(std.br**)((byte*)self + 8))
			{
				acx(self, 1u);
			}
			source = (std.br*)((byte*)*(std.br**)self + index * 28);
		}
		else if (last == *(std.br**)((byte*)self + 8))
		{
			acx(self, 1u);
		}
		std.br* dest = *(std.br**)((byte*)self + 4);
		bool constructed = false;
		try
		{
			if (dest != null)
			{
				*(int*)((byte*)dest + 20) = 7;
				*(int*)((byte*)dest + 16) = 0;
				*(char*)dest = '\0';
				MoveAssignWideString(dest, source);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(dest, dest);
			}
		}
		*(std.br**)((byte*)self + 4) = (std.br*)((byte*)*(std.br**)((byte*)self + 4) + 28);
	}

	/// <summary>
	/// No bounds check. _Pos is scaled by 28 bytes from the start, so index 3 is 84 bytes in.
	/// </summary>
	internal unsafe static std.br* VectorElementAt(std.cp* self, uint _Pos)
	{
		return (std.br*)((byte*)*(std.br**)self + _Pos * 28u);
	}

	/// <summary>
	/// Measures up to the first zero byte, then replaces the contents through akg.
	/// </summary>
	internal unsafe static std.bh* AssignNarrowString(std.bh* self, sbyte* _Ptr)
	{
		sbyte* end = _Ptr;
		while (*end != 0)
		{
			end++;
		}
		uint length = (uint)(end - _Ptr);
		return akg(self, _Ptr, length);
	}

	internal unsafe static std.cz* ConstructStringBase(std.cz* self, std.cq* _Al)
	{
		return self;
	}

	internal unsafe static void DestroyStringBase(std.cz* self)
	{
	}

	internal unsafe static std.cq* ConstructNoOp(std.cq* self)
	{
		return self;
	}

	/// <summary>
	/// Returns the first index at or after _Off where the _Count characters of _Ptr occur, or
	/// uint.MaxValue if there is none. An empty pattern matches at _Off whenever _Off is within the
	/// string.
	/// </summary>
	internal unsafe static uint FindWideString(std.br* self, char* _Ptr, uint _Off, uint _Count)
	{
		uint size = *(uint*)((byte*)self + 16);
		if (_Count == 0u && _Off <= size)
		{
			return _Off;
		}
		if (_Off < size)
		{
			uint remaining = size - _Off;
			if (_Count <= remaining)
			{
				// remaining becomes the number of start positions that still leave room for the
				// whole pattern. Size 6, offset 0 and a 3-character pattern give 4.
				remaining = remaining - _Count + 1u;
				char* data;
				if (8u <= *(uint*)((byte*)self + 20))
				{
					data = *(char**)self;
				}
				else
				{
					data = (char*)self;
				}
				char* start = data + _Off;
				while (true)
				{
					// WideFind locates the next occurrence of the pattern's first character, then
					// WideCompare checks the full pattern there. Searching 'abd' in 'abcabd' finds
					// 'a' at 0 and fails at 'c'. It then finds 'a' at 3 and returns 3.
					char* match = WideFind(start, remaining, _Ptr);
					if (match == null)
					{
						break;
					}
					if (WideCompare(match, _Ptr, _Count) == 0)
					{
						return (uint)(match - data);
					}
					// Steps past the failed candidate: the positions already examined, including
					// the match, come off remaining, and the search resumes one character later.
					remaining = (uint)(remaining - 1 - (match - start));
					start = match + 1;
				}
			}
		}
		return uint.MaxValue;
	}

	/// <summary>
	/// A null input produces a null buffer, not an empty string.
	/// </summary>
	internal unsafe static void InitNarrowConversion(jc* self, char* psz, uint nConvertCodePage)
	{
		if (psz == null)
		{
			*(sbyte**)self = null;
			return;
		}
		// length includes the terminator, so the NUL is converted too. Allowing 4 bytes per
		// character usually succeeds in one pass. 'abc' needs 16 bytes, well within the 128-byte
		// inline area.
		int length = lstrlenW(psz) + 1;
		int bytes = length << 2;
		AllocateConversionBuffer((sbyte**)self, bytes, (sbyte*)((byte*)self + 4), 128);
		if (WideCharToMultiByte(nConvertCodePage, 0u, psz, length, *(sbyte**)self, bytes, null, null) == 0)
		{
			// 122 is ERROR_INSUFFICIENT_BUFFER. In that case the exact size is queried by passing
			// a null buffer, the buffer is resized, and the conversion is retried once. Any other
			// failure, or a failed retry, goes to ThrowLastWin32Error.
			if (GetLastError() == 122u)
			{
				bytes = WideCharToMultiByte(nConvertCodePage, 0u, psz, length, null, 0, null, null);
				AllocateConversionBuffer((sbyte**)self, bytes, (sbyte*)((byte*)self + 4), 128);
				if (WideCharToMultiByte(nConvertCodePage, 0u, psz, length, *(sbyte**)self, bytes, null, null) != 0)
				{
					return;
				}
			}
			ThrowLastWin32Error();
		}
	}

	internal unsafe static void InitWideConversion(jd* self, sbyte* psz, uint nCodePage)
	{
		if (psz == null)
		{
			*(char**)self = null;
			return;
		}
		// Sized at one character per input byte, terminator included. The insufficient-buffer
		// retry below covers any input that needs more.
		int length = lstrlenA(psz) + 1;
		AllocateConversionBuffer((char**)self, length, (char*)((byte*)self + 4), 128);
		if (MultiByteToWideChar(nCodePage, 0u, psz, length, *(char**)self, length) == 0)
		{
			if (GetLastError() == 122u)
			{
				int required = MultiByteToWideChar(nCodePage, 0u, psz, length, null, 0);
				AllocateConversionBuffer((char**)self, required, (char*)((byte*)self + 4), 128);
				if (MultiByteToWideChar(nCodePage, 0u, psz, length, *(char**)self, required) != 0)
				{
					return;
				}
			}
			ThrowLastWin32Error();
		}
	}

	/// <summary>
	/// A self-move does nothing. Otherwise self's elements and storage are released first, then
	/// self takes _Right's pointers, and _Right is left empty.
	/// </summary>
	internal unsafe static void MoveAssignVector(std.cp* self, std.cp* _Right)
	{
		if (self != _Right)
		{
			TidyVector(self);
			SwapAll((std._Container_base0*)self, (std._Container_base0*)_Right);
			*(void**)self = *(void**)_Right;
			*(void**)((byte*)self + 4) = *(void**)((byte*)_Right + 4);
			*(void**)((byte*)self + 8) = *(void**)((byte*)_Right + 8);
			*(void**)_Right = null;
			*(void**)((byte*)_Right + 4) = null;
			*(void**)((byte*)_Right + 8) = null;
		}
	}

	internal unsafe static void Deallocate(std.cq* self, sbyte* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// Appends all of _Right through aks.
	/// </summary>
	internal unsafe static std.br* AppendWideString(std.br* self, std.br* _Right)
	{
		return aks(self, _Right, 0u, uint.MaxValue);
	}

	/// <summary>
	/// An iterator here is a bare element pointer in its first word. Begin copies the start
	/// pointer, and VectorEnd copies the one-past-last pointer.
	/// </summary>
	internal unsafe static std.je* VectorBegin(std.cp* self, std.je* result)
	{
		*(void**)result = *(void**)self;
		return result;
	}

	internal unsafe static std.je* VectorEnd(std.cp* self, std.je* result)
	{
		*(void**)result = *(void**)((byte*)self + 4);
		return result;
	}

	internal unsafe static std.cu* GetAllocator(std.cp* self, std.cu* result)
	{
		return result;
	}

	internal unsafe static std.br* Dereference(std.je* self)
	{
		return *(std.br**)self;
	}

	/// <summary>
	/// Advances by one 28-byte element.
	/// </summary>
	internal unsafe static std.je* Increment(std.je* self)
	{
		*(std.br**)self = (std.br*)((byte*)*(std.br**)self + 28);
		return self;
	}

	/// <summary>
	/// Iterators compare by that pointer alone.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NotEqual(std.go* self, std.go* _Right)
	{
		return *(void**)self != *(void**)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsInside(std.bh* self, sbyte* _Ptr)
	{
		if (_Ptr != null)
		{
			sbyte* data;
			if (16u <= *(uint*)((byte*)self + 20))
			{
				data = *(sbyte**)self;
			}
			else
			{
				data = (sbyte*)self;
			}
			if (_Ptr >= data && data + *(int*)((byte*)self + 16) > _Ptr)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Stores only the element pointer; _Pvector is not recorded.
	/// </summary>
	internal unsafe static std.je* ConstructIterator(std.je* self, std.br* _Parg, std._Container_base0* _Pvector)
	{
		*(std.br**)self = _Parg;
		return self;
	}

	internal unsafe static std.br* Dereference(std.go* self)
	{
		return *(std.br**)self;
	}

	internal unsafe static std.go* Increment(std.go* self)
	{
		*(std.br**)self = (std.br*)((byte*)*(std.br**)self + 28);
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorsEqual(std.go* self, std.go* _Right)
	{
		return *(void**)self == *(void**)_Right;
	}

	/// <summary>
	/// 4294967294 is uint.MaxValue minus one, just as the wide limit is int.MaxValue minus one.
	/// </summary>
	internal unsafe static uint NarrowStringMaxSize(std.bh* self)
	{
		return 4294967294u;
	}

	internal unsafe static std.go* ConstructIterator(std.go* self, std.br* _Parg, std._Container_base0* _Pvector)
	{
		*(std.br**)self = _Parg;
		return self;
	}

	internal unsafe static void AssignIterator(std.go* self, std.go* other)
	{
	}

	internal unsafe static uint AllocatorMaxSize(std.cq* self)
	{
		return uint.MaxValue;
	}

	/// <summary>
	/// Frees pBuff unless it is the inline buffer. nFixedBufferLength is not read.
	/// </summary>
	internal unsafe static void FreeConversionBuffer(sbyte* pBuff, sbyte* pszFixedBuffer, int nFixedBufferLength)
	{
		if (pBuff != pszFixedBuffer)
		{
			free(pBuff);
		}
	}

	internal unsafe static void FreeConversionBuffer(char* pBuff, char* pszFixedBuffer, int nFixedBufferLength)
	{
		if (pBuff != pszFixedBuffer)
		{
			free(pBuff);
		}
	}

	internal unsafe static std.cp* ForwardValue(std.cp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.br* PassValue(std.br* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Makes *ppBuff a buffer of nLength bytes, switching between the inline buffer and the heap.
	/// If it is on the heap and too big for inline, _recalloc resizes it. If it is on the heap but
	/// fits, it is freed and the inline buffer used again. If it is inline but too small, calloc
	/// supplies a zeroed block; otherwise it stays inline. Example: 200 against a fixed length of
	/// 128, starting inline, takes the calloc path.
	/// </summary>
	internal unsafe static void AllocateConversionBuffer(sbyte** ppBuff, int nLength, sbyte* pszFixedBuffer, int nFixedBufferLength)
	{
		// Each invalid argument is reported to afu as E_INVALIDARG.
		if (ppBuff == null)
		{
			afu(unchecked((int)0x80070057));
		}
		if (nLength < 0)
		{
			afu(unchecked((int)0x80070057));
		}
		if (pszFixedBuffer == null)
		{
			afu(unchecked((int)0x80070057));
		}
		sbyte* current = *ppBuff;
		if (current != pszFixedBuffer)
		{
			if (nLength > nFixedBufferLength)
			{
				sbyte* grown = (sbyte*)_recalloc(current, (uint)nLength, 1u);
				// The old pointer is still held in current, so a failed _recalloc leaves *ppBuff
				// unchanged while afu receives E_OUTOFMEMORY.
				if (grown == null)
				{
					afu(unchecked((int)0x8007000E));
				}
				*ppBuff = grown;
			}
			else
			{
				free(current);
				*ppBuff = pszFixedBuffer;
			}
		}
		else if (nLength > nFixedBufferLength)
		{
			*ppBuff = (sbyte*)calloc((uint)nLength, 1u);
		}
		else
		{
			*ppBuff = pszFixedBuffer;
		}
		// Catches a failed calloc. On every other path *ppBuff is already non-null.
		if (*ppBuff == null)
		{
			afu(unchecked((int)0x8007000E));
		}
	}

	/// <summary>
	/// Handles the same four cases as the byte version, but lengths are in 16-bit characters, so
	/// _recalloc and calloc receive an element size of 2.
	/// </summary>
	internal unsafe static void AllocateConversionBuffer(char** ppBuff, int nLength, char* pszFixedBuffer, int nFixedBufferLength)
	{
		if (ppBuff == null)
		{
			afu(unchecked((int)0x80070057));
		}
		if (nLength < 0)
		{
			afu(unchecked((int)0x80070057));
		}
		if (pszFixedBuffer == null)
		{
			afu(unchecked((int)0x80070057));
		}
		char* current = *ppBuff;
		if (current != pszFixedBuffer)
		{
			if (nLength > nFixedBufferLength)
			{
				char* grown = (char*)_recalloc(current, (uint)nLength, 2u);
				if (grown == null)
				{
					afu(unchecked((int)0x8007000E));
				}
				*ppBuff = grown;
			}
			else
			{
				free(current);
				*ppBuff = pszFixedBuffer;
			}
		}
		else if (nLength > nFixedBufferLength)
		{
			*ppBuff = (char*)calloc((uint)nLength, 2u);
		}
		else
		{
			*ppBuff = pszFixedBuffer;
		}
		if (*ppBuff == null)
		{
			afu(unchecked((int)0x8007000E));
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AllocatorsDiffer(std.cu* _Left, std.cu* _Right)
	{
		return false;
	}

	/// <summary>
	/// Move-assigns each element from _First up to _Last into consecutive slots starting at _Dest,
	/// front to back, and returns one past the last slot written. Working forward keeps this
	/// correct for an overlapping range when _Dest lies below _First.
	/// </summary>
	internal unsafe static std.br* MoveRange(std.br* _First, std.br* _Last, std.br* _Dest)
	{
		std.br* dest = _Dest;
		for (std.br* item = _First; item != _Last; item = (std.br*)((byte*)item + 28))
		{
			MoveAssignWideString(dest, item);
			dest = (std.br*)((byte*)dest + 28);
		}
		return dest;
	}

	/// <summary>
	/// Measures _Ptr up to its NUL and appends that many characters through aks.
	/// </summary>
	internal unsafe static std.br* AppendWideString(std.br* self, char* _Ptr)
	{
		char* end = _Ptr;
		while (*end != '\0')
		{
			end++;
		}
		uint length = (uint)(end - _Ptr);
		return aks(self, _Ptr, length);
	}

	internal unsafe static std.br* PassArgument(std.br* _Arg)
	{
		return _Arg;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AllocatorsEqual(std.cu* left, std.cu* right)
	{
		return true;
	}

	internal unsafe static std.br* MoveRange(std.br* _First, std.br* _Last, std.br* _Dest, std._Nonscalar_ptr_iterator_tag category)
	{
		for (; _First != _Last; _First = (std.br*)((byte*)_First + 28))
		{
			MoveAssignWideString(_Dest, _First);
			_Dest = (std.br*)((byte*)_Dest + 28);
		}
		return _Dest;
	}

	internal unsafe static std.br* MoveWideString(std.br* self, std.br* _Right)
	{
		return MoveAssignWideString(self, _Right);
	}

	internal unsafe static char* wcsrchr(char* _Str, [MarshalAs(UnmanagedType.U2)] char _Ch)
	{
		return apj(_Str, _Ch);
	}

	/// <summary>
	/// Values that are zero or negative as an int pass through unchanged, so success stays 0 and an
	/// existing HRESULT is not wrapped again. Other values keep their low 16 bits under the Win32
	/// facility with the failure bit set, so 122 becomes 0x8007007A.
	/// </summary>
	internal static int HRESULT_FROM_WIN32(uint x)
	{
		if ((int)x <= 0)
		{
			return (int)x;
		}
		return (int)(x & 0xFFFFu | 0x80070000u);
	}

	/// <summary>
	/// uint.MaxValue in __native_dllmain_reason means no DllMain reason has been recorded. The
	/// values 1 and 0 are the Windows process-attach and process-detach reasons.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasDllMainReason()
	{
		return __native_dllmain_reason != uint.MaxValue;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessAttach()
	{
		return __native_dllmain_reason == 1u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsProcessDetach()
	{
		return __native_dllmain_reason == 0u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasVcclritReason()
	{
		return __native_vcclrit_reason != uint.MaxValue;
	}

	/// <summary>
	/// Managed code is allowed unless a process-attach or process-detach DllMain call is under way
	/// with no recorded __native_vcclrit_reason. For example, reason 1 with vcclrit at
	/// uint.MaxValue gives false, while reason 2 gives true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CanRunManagedCode()
	{
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
	}

	/// <summary>
	/// Carries both the original load failure and the failure that happened while cleaning up after
	/// it.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Adds the handler to ModuleUninitializer's list. RegisterUnloadEvents uses this to register
	/// DomainUnload.
	/// </summary>
	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Reads the native GUID layout field by field in native byte order: a 32-bit value, two 16-bit
	/// values, then eight single bytes.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Guid ToGuid(_GUID* guid)
	{
		byte* data = (byte*)guid;
		return new Guid(*(uint*)data, *(ushort*)(data + 4), *(ushort*)(data + 6), data[8], data[9], data[10], data[11], data[12], data[13], data[14], data[15]);
	}

	/// <summary>
	/// cookie is ignored; the method only calls GC.KeepAlive and returns 0.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static int KeepAlive(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when amo holds while aao is clear, or when amp holds while aaq is clear and
	/// __native_startup_state is still its default value.
	/// </summary>
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		return (amo() && !aao) || (amp() && !aaq && __native_startup_state == default(__enative_startup_state));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetInitializationFlag()
	{
		return aap;
	}

	/// <summary>
	/// Each Reset method below puts one module-state field back to zero, false or its default
	/// value.
	/// </summary>
	internal static void ResetInitialized()
	{
		initialized = 0;
	}

	internal static void ResetUninitialized()
	{
		uninitialized = 0;
	}

	internal static void ResetDomainFlag()
	{
		domainFlag = false;
	}

	internal static void ResetThirdProgressState()
	{
		thirdProgressState = default(Progress.State);
	}

	internal static void ResetSecondProgressState()
	{
		secondProgressState = default(Progress.State);
	}

	internal static void ResetFourthProgressState()
	{
		fourthProgressState = default(Progress.State);
	}

	internal static void ResetFirstProgressState()
	{
		firstProgressState = default(Progress.State);
	}

	/// <summary>
	/// The failure message is stored in the GC root before ams is called, so a load failure
	/// reported afterwards carries this step's text.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* self)
	{
		SetGcRoot((nh*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		ams();
	}

	/// <summary>
	/// Follows the same pattern: the message is stored first, then DomainUnload is registered with
	/// the module uninitializer.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadEvents(LanguageSupport* self)
	{
		SetGcRoot((nh*)self, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(new EventHandler(DomainUnload));
	}

	[SecurityCritical]
	internal static void UninitializeAppDomain()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Calls _exit_callback, then clears aao. If aaz is set, the C runtime is shut down with
	/// _cexit, __native_startup_state returns to its default, and aaz is cleared. aaq is cleared
	/// last. Always returns 0 and never reads cookie.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int UninitializeDefaultDomainCallback(void* cookie)
	{
		_exit_callback();
		aao = false;
		if (aaz)
		{
			_cexit();
			__native_startup_state = default(__enative_startup_state);
			aaz = false;
		}
		aaq = false;
		return 0;
	}

	/// <summary>
	/// Only the first call after initialisation does any work. Interlocked.Exchange flips
	/// uninitialized from 0 to 1 and returns the old value, so repeated or concurrent unload events
	/// cannot run the teardown twice. aar is then decremented atomically, the domain is
	/// uninitialised, and ank runs only when aar reaches zero.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	[SecurityCritical]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
		{
			bool lastDomain = Interlocked.Decrement(ref aar) == 0;
			UninitializeAppDomain();
			if (lastDomain)
			{
				ank();
			}
		}
	}

	/// <summary>
	/// Undoes the aar count taken by InitializeModule. If that throws, the result is a nested
	/// module-load failure that still carries innerException, so the original cause is kept. The
	/// bare catch handles throws of objects that are not Exceptions.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void Cleanup(LanguageSupport* self, Exception innerException)
	{
		try
		{
			bool lastDomain = Interlocked.Decrement(ref aar) == 0;
			UninitializeAppDomain();
			if (lastDomain)
			{
				ank();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedModuleLoadException(innerException, nestedException);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	/// <summary>
	/// The GC root must be constructed before SetGcRoot or GetGcRoot are used.
	/// DestroyLanguageSupport frees it.
	/// </summary>
	[SecurityCritical]
	internal unsafe static LanguageSupport* ConstructLanguageSupport(LanguageSupport* self)
	{
		ConstructGcRoot((nh*)self);
		return self;
	}

	[SecurityCritical]
	internal unsafe static void DestroyLanguageSupport(LanguageSupport* self)
	{
		DestroyGcRoot((nh*)self);
	}

	/// <summary>
	/// Stores a generic failure message, counts this module in aar, then calls anh. On any failure
	/// the count is undone through Cleanup, but only if it was taken. A ModuleLoadException is then
	/// raised with the most recent message stored in the GC root.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void InitializeModule(LanguageSupport* self)
	{
		bool counted = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetGcRoot((nh*)self, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment sits in the finally of an empty try inside a constrained region, so a
			// thread abort cannot fall between the increment and setting counted. The two
			// therefore stay in step for the catch blocks.
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref aar);
				counted = true;
			}
			anh(self);
		}
		catch (Exception exception)
		{
			if (counted)
			{
				Cleanup(self, exception);
			}
			ThrowModuleLoadException(GetGcRoot((nh*)self), exception);
		}
		catch
		{
			if (counted)
			{
				Cleanup(self, null);
			}
			ThrowModuleLoadException(GetGcRoot((nh*)self), null);
		}
	}

	/// <summary>
	/// Allocates a normal GCHandle with no target and keeps its raw value in self's first word. A
	/// string stored later through SetGcRoot stays reachable through this handle.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static nh* ConstructGcRoot(nh* self)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(void**)self = handle.ToPointer();
		return self;
	}

	/// <summary>
	/// Frees the handle and nulls the word, so the freed handle value is not used again.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void DestroyGcRoot(nh* self)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(void**)self);
		handle.Free();
		*(void**)self = null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static nh* SetGcRoot(nh* self, string t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(void**)self);
		handle.Target = t;
		return self;
	}

	/// <summary>
	/// The target is cast directly, so it must be a string or null.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string GetGcRoot(nh* self)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(void**)self);
		return (string)handle.Target;
	}

	/// <summary>
	/// Returns the stored handle boxed as a ValueType, or null when none is stored.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static ValueType GetLockHandle()
	{
		if (lockHandle != null)
		{
			return GCHandle.FromIntPtr(new IntPtr(lockHandle));
		}
		return null;
	}

	/// <summary>
	/// Clears lockHandle before handing value to anx.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void SetLock(object value)
	{
		lockHandle = null;
		anx(value);
	}

	/// <summary>
	/// The lock counts as initialised whenever any() returns a non-null object.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		return any() != null;
	}

	/// <summary>
	/// The first reference creates a new lock object and restarts the count at 0, and each call
	/// then adds one. Two InitializeLock calls leave lockCount at 2, and only the second
	/// TerminateLock brings it to 0 and calls anz.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void AddLockRef()
	{
		if (!IsLockInitialized())
		{
			SetLock(new object());
			lockCount = 0;
		}
		lockCount = lockCount + 1;
	}

	/// <summary>
	/// anz runs only when the count lands exactly on 0.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void RemoveLockRef()
	{
		lockCount = lockCount - 1;
		if (lockCount == 0)
		{
			anz();
		}
	}

	/// <summary>
	/// Calls Monitor.Enter on the object any() returns, which must not be null. TryEnterLock checks
	/// IsLockInitialized before calling this.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void EnterLock()
	{
		Monitor.Enter(any());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitLock()
	{
		Monitor.Exit(any());
	}

	/// <summary>
	/// Enters the monitor only when a lock object exists, and returns whether it did, so callers
	/// can pair it with TryExitLock.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool entered = false;
		if (IsLockInitialized())
		{
			EnterLock();
			entered = true;
		}
		return entered;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool exited = false;
		if (IsLockInitialized())
		{
			ExitLock();
			exited = true;
		}
		return exited;
	}

	/// <summary>
	/// Adds a reference, creating the lock on first use, and reports whether a lock object now
	/// exists.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLock()
	{
		AddLockRef();
		return IsLockInitialized();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void TerminateLock()
	{
		RemoveLockRef();
	}

	/// <summary>
	/// Appends func to an exit table reached through three caller-owned variables: the entry
	/// capacity and the encoded begin and end pointers. Returns 0 when func was stored. Returns -1
	/// when func is null, the lock is not initialised, or memory ran out. The update happens under
	/// the module lock, and begin and end are re-encoded only after the new entry is written.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, void*** __ponexitend_e, void*** __ponexitbegin_e)
	{
		if (func == null)
		{
			return -1;
		}
		delegate*<void> registered = null;
		if (TryEnterLock())
		{
			try
			{
				try
				{
					void** begin = (void**)DecodePointer(*__ponexitbegin_e);
					void** end = (void**)DecodePointer(*__ponexitend_e);
					// used is in bytes and each entry takes 4, so used >> 2 is the number of
					// entries stored. The table grows once that count reaches the capacity.
					int used = (int)((byte*)end - (byte*)begin);
					if (*__pexit_list_size - 1u < (uint)used >> 2)
					{
						try
						{
							// Normal growth adds to the byte size the smaller of itself and 2048,
							// and to the capacity the smaller of itself and 512. Capacity 32 (128
							// bytes) becomes 64 entries in 256 bytes. Capacity 1024 (4096 bytes)
							// becomes 1536 entries in 6144 bytes.
							uint bytes = *__pexit_list_size * 4u;
							uint growth = bytes < 2048u ? bytes : 2048u;
							IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(bytes + growth)));
							// end is rebuilt from the saved byte offset because the block may have
							// moved.
							end = (void**)((byte*)grown.ToPointer() + used);
							begin = (void**)grown.ToPointer();
							uint size = *__pexit_list_size;
							*__pexit_list_size = size + (512u < size ? 512u : size);
						}
						catch (OutOfMemoryException)
						{
							// If the larger request fails, a minimal growth of four entries (16
							// bytes) is tried. If that fails too, the outer catch leaves
							// registered null and -1 is returned.
							IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4u + 16u)));
							end = (void**)((byte*)grown.ToPointer() - (byte*)begin + (byte*)end);
							begin = (void**)grown.ToPointer();
							*__pexit_list_size = *__pexit_list_size + 4u;
						}
					}
					*end = (void*)func;
					end++;
					registered = func;
					*__ponexitbegin_e = (void**)EncodePointer(begin);
					*__ponexitend_e = (void**)EncodePointer(end);
				}
				catch (OutOfMemoryException)
				{
				}
			}
			finally
			{
				// The lock is released even when growth throws.
				TryExitLock();
			}
			if (registered != null)
			{
				return 0;
			}
		}
		return -1;
	}

	/// <summary>
	/// Creates an empty process-level table of 32 four-byte entries (128 bytes). abe and abf both
	/// receive the encoded start, and abd receives 32. Returns 1 on success, or 0 when the lock
	/// could not be set up, in which case no table is created.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitializeLock())
		{
			IntPtr table = Marshal.AllocHGlobal(128);
			abe = (void**)EncodePointer(table.ToPointer());
			abf = abe;
			abd = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Sets up the per-domain table the same way, but returns 1 even when InitializeLock fails and
	/// no table was created.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitializeLock())
		{
			IntPtr table = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (void**)EncodePointer(table.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the incoming pointer's value as a metadata method token of this module. It resolves
	/// the token to a runtime method handle and returns that method's native entry point.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle module = GetThisModuleHandle();
		RuntimeMethodHandle method = module.ResolveMethodHandle((int)(void*)methodToken);
		IntPtr pointer = method.GetFunctionPointer();
		return (delegate*<void*>)pointer.ToPointer();
	}
}
