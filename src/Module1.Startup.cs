using System;
using System.Runtime.InteropServices;
using System.Security;

using ATL;
using c;

// The C++/CLI module's start and exit: DefaultDomain's state, LanguageSupport::_Initialize, the
// exit lock's handle and the per-process and per-appdomain exit tables.
internal partial class Module1
{
	// DefaultDomain::InitializedPerProcess
	internal static bool aao;

	// Set once the default domain has been initialized; GetInitializationFlag reads it.
	internal static bool aap;

	// DefaultDomain::InitializedNative
	internal static bool aaq;

	// The number of appdomains that have initialized the module.
	internal static int aar;

	// DefaultDomain::InitializedNativeFromCCTOR
	internal static bool aaz;

	// The per-process exit table: its size in entries, and its begin and end, stored encoded.
	internal static uint abd;

	internal static unsafe void** abe;

	internal static unsafe void** abf;

	// uint.MaxValue outside DllMain.
	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static uint __native_vcclrit_reason = uint.MaxValue;

	internal static __enative_startup_state __native_startup_state;

	// The static CAtlReleaseManagedClassFactories object; aht is its exit-time destructor.
	internal static CAtlReleaseManagedClassFactories atlReleaseManagedClassFactories;

	/// <summary>
	/// A C++/CLI module starts from its static constructor.
	/// </summary>
	[SecuritySafeCritical]
	unsafe static Module1()
	{
		LanguageSupport languageSupport;
		ConstructLanguageSupport(&languageSupport);
		try
		{
			InitializeModule(&languageSupport);
		}
		finally
		{
			DestroyLanguageSupport(&languageSupport);
		}
	}

	/// <summary>
	/// LanguageSupport::_Initialize: the vtable stage, the default domain's native and per-process
	/// stages, the per-appdomain stage, then the unload events. A failure reports the message of
	/// the stage that was running.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void anh(LanguageSupport* self)
	{
		domainFlag = AppDomain.CurrentDomain.IsDefaultAppDomain();
		// The module has no native vtables to fix up; the stage is only recorded.
		SetGcRoot((nh*)self, "The C++ module failed to load during vtable initialization.\n");
		firstProgressState = Progress.State.Started;
		firstProgressState = Progress.State.Completed;
		if (NeedsInitialization())
		{
			InitializeDefaultAppDomain(self);
		}
		SetGcRoot((nh*)self, "The C++ module failed to load during appdomain initialization.\n");
		fourthProgressState = Progress.State.Started;
		_initatexit_app_domain();
		fourthProgressState = Progress.State.Completed;
		initialized = 1;
		RegisterUnloadEvents(self);
	}

	/// <summary>
	/// DefaultDomain::Initialize: runs the per-process initializers once: the exit table, then the
	/// static CAtlReleaseManagedClassFactories object and its destructor's registration.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void ams()
	{
		if (amo() && !aao)
		{
			thirdProgressState = Progress.State.Started;
			aao = true;
			_initatexit_m();
			fixed (CAtlReleaseManagedClassFactories* factories = &atlReleaseManagedClassFactories)
			{
				ConstructReleaseFactories(factories);
			}
			RegisterReleaseFactories();
			thirdProgressState = Progress.State.Completed;
		}
		aap = true;
	}

	// DefaultDomain::HasPerProcess: this module has per-process initializers.
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool amo()
	{
		return true;
	}

	// DefaultDomain::HasNative: this module has no native initializers.
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool amp()
	{
		return false;
	}

	/// <summary>
	/// UninitializeDefaultDomain: runs the default domain's exit code while it was initialized.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void ank()
	{
		if (aao || aaq)
		{
			UninitializeDefaultDomainCallback(null);
		}
	}

	// Keeps value alive through a GCHandle stored in lockHandle.
	[SecurityCritical]
	internal unsafe static void anx(object value)
	{
		lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	[SecuritySafeCritical]
	internal unsafe static object any()
	{
		if (lockHandle == null)
		{
			return null;
		}
		return GCHandle.FromIntPtr(new IntPtr(lockHandle)).Target;
	}

	[SecurityCritical]
	internal unsafe static void anz()
	{
		if (lockHandle != null)
		{
			GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
			lockHandle = null;
		}
	}

	/// <summary>
	/// The destructor of the static CAtlReleaseManagedClassFactories object. It releases the ATL
	/// module's class factories, and this module registers none, so nothing is left to release.
	/// </summary>
	internal static void aht()
	{
	}

	[SecurityCritical]
	internal unsafe static int _atexit_m(delegate*<void> func)
	{
		fixed (uint* size = &abd)
		fixed (void*** end = &abf)
		fixed (void*** begin = &abe)
		{
			return _atexit_helper(func, size, end, begin);
		}
	}

	/// <summary>
	/// Runs the per-process exit table last entry first, then frees it.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void _exit_callback()
	{
		fixed (uint* size = &abd)
		fixed (void*** end = &abf)
		fixed (void*** begin = &abe)
		{
			RunExitTable(size, end, begin);
		}
	}

	/// <summary>
	/// Runs the appdomain's exit table last entry first, then frees it.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void _app_exit_callback()
	{
		fixed (uint* size = &__exit_list_size_app_domain)
		fixed (void*** end = &__onexitend_app_domain)
		fixed (void*** begin = &__onexitbegin_app_domain)
		{
			RunExitTable(size, end, begin);
		}
	}

	// Each entry is cleared before it runs, so none runs twice. The table's lock reference, taken
	// when the table was set up, is given back.
	private unsafe static void RunExitTable(uint* size, void*** pend, void*** pbegin)
	{
		if (*size == 0u)
		{
			return;
		}
		void** begin = (void**)DecodePointer(*pbegin);
		void** end = (void**)DecodePointer(*pend);
		if (begin != null && end != null)
		{
			while (--end >= begin)
			{
				delegate*<void> func = (delegate*<void>)*end;
				*end = null;
				if (func != null)
				{
					func();
				}
			}
			Marshal.FreeHGlobal(new IntPtr(begin));
		}
		*pbegin = (void**)EncodePointer(null);
		*pend = *pbegin;
		*size = 0u;
		TerminateLock();
	}
}
