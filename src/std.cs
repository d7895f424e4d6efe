using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The VS2010 C++ standard library classes that Module1 works on, as raw native storage of the
// x86 size. Module1 reads and writes their fields by offset.
namespace std
{
	// wstring: characters inline at 0 while capacity < 8, else a heap pointer at 0; size at 16,
	// capacity at 20.
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	[NativeCppClass]
	internal struct br
	{
	}

	// string: the same layout with 15 inline characters.
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	[NativeCppClass]
	internal struct bh
	{
	}

	// vector<wstring>: first 0, last 4, end 8, allocator 12.
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[NativeCppClass]
	internal struct cp
	{
	}

	// _String_val<char> and _String_val<wchar_t>: the storage of bh and br.
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	[NativeCppClass]
	internal struct cz
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 28)]
	[NativeCppClass]
	internal struct dc
	{
	}

	// _Vector_val<wstring>: the storage of cp.
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[NativeCppClass]
	internal struct dd
	{
	}

	// allocator<char>, allocator<wchar_t>, allocator<wstring>: empty.
	[StructLayout(LayoutKind.Sequential, Size = 1)]
	[NativeCppClass]
	internal struct cq
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	[NativeCppClass]
	internal struct cs
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	[NativeCppClass]
	internal struct cu
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	[NativeCppClass]
	internal struct bg
	{
	}

	// vector<wstring>::iterator and const_iterator: one element pointer.
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct je
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct go
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	[NativeCppClass]
	internal struct _Container_base0
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct _Container_base12
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	[NativeCppClass]
	internal struct _Iterator_base0
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Iterator_base12
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	[NativeCppClass]
	internal struct _Nonscalar_ptr_iterator_tag
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Exception_ptr
	{
	}

	// exception: vtable, message, free flag.
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	[NativeCppClass]
	internal struct exception
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 12)]
	[NativeCppClass]
	internal struct runtime_error
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 20)]
	[NativeCppClass]
	internal struct system_error
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct locale
	{
		[StructLayout(LayoutKind.Sequential, Size = 8)]
		[NativeCppClass]
		internal struct facet
		{
		}
	}

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct ios_base
	{
		[StructLayout(LayoutKind.Sequential, Size = 20)]
		[NativeCppClass]
		internal struct failure
		{
		}
	}
}
