using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The ATL classes that Module1 works on, as raw native storage of the x86 size.
namespace ATL
{
	// HRESULT
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct CAtlException
	{
	}

	// BSTR
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct CComBSTR
	{
	}

	// VARIANT
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[NativeCppClass]
	internal struct CComVariant
	{
	}

	// HANDLE
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct CHandle
	{
	}

	// HKEY, sam, transaction
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	[NativeCppClass]
	internal struct CRegKey
	{
	}

	// CRITICAL_SECTION
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[NativeCppClass]
	internal struct CComCriticalSection
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	[NativeCppClass]
	internal struct CAtlReleaseManagedClassFactories
	{
	}

	// CW2AEX<128>: the result pointer at 0, then a 128-byte inline buffer.
	[StructLayout(LayoutKind.Sequential, Size = 132)]
	[NativeCppClass]
	internal struct jc
	{
	}

	// CA2WEX<128>: the result pointer at 0, then 128 inline wchar_t.
	[StructLayout(LayoutKind.Sequential, Size = 260)]
	[NativeCppClass]
	internal struct jd
	{
	}
}
