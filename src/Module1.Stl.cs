using System;
using System.Runtime.InteropServices;

using ATL;

// The VS2010 string and vector members that Module1 calls: wstring::assign, append and insert,
// string::assign, vector<wstring>::_Reserve, the allocators, and ATL's AtlThrow. Where the C++
// library throws out_of_range, length_error or bad_alloc, a managed exception is thrown instead.
internal partial class Module1
{
	/// <summary>
	/// wstring::assign(right, roff, count): the substring of _Right from _Roff, at most _Count
	/// characters. Assigning a part of self keeps only that part.
	/// </summary>
	internal unsafe static std.br* acq(std.br* self, std.br* _Right, uint _Roff, uint _Count)
	{
		uint rightSize = *(uint*)((byte*)_Right + 16);
		if (rightSize < _Roff)
		{
			ThrowOutOfRange();
		}
		uint num = rightSize - _Roff;
		if (_Count < num)
		{
			num = _Count;
		}
		if (self == _Right)
		{
			char* data = (char*)StringData(self, 2u);
			wmemmove(data, data + _Roff, num);
			SetWideStringLength(self, num);
		}
		else if (GrowString(self, num, 2u))
		{
			WideCopy((char*)StringData(self, 2u), (char*)StringData(_Right, 2u) + _Roff, num);
			SetWideStringLength(self, num);
		}
		return self;
	}

	/// <summary>
	/// wstring::assign(ptr, count). _Ptr may point into self's own characters.
	/// </summary>
	internal unsafe static std.br* acq(std.br* self, char* _Ptr, uint _Count)
	{
		if (IsInside(self, _Ptr))
		{
			return acq(self, self, (uint)(_Ptr - (char*)StringData(self, 2u)), _Count);
		}
		if (GrowString(self, _Count, 2u))
		{
			WideCopy((char*)StringData(self, 2u), _Ptr, _Count);
			SetWideStringLength(self, _Count);
		}
		return self;
	}

	/// <summary>
	/// wstring::append(right, roff, count). The source is read after growing, so appending a part
	/// of self reads the new buffer.
	/// </summary>
	internal unsafe static std.br* aks(std.br* self, std.br* _Right, uint _Roff, uint _Count)
	{
		uint rightSize = *(uint*)((byte*)_Right + 16);
		if (rightSize < _Roff)
		{
			ThrowOutOfRange();
		}
		if (rightSize - _Roff < _Count)
		{
			_Count = rightSize - _Roff;
		}
		uint size = *(uint*)((byte*)self + 16);
		if (uint.MaxValue - size <= _Count)
		{
			ThrowLengthError("string too long");
		}
		if (0u < _Count && GrowString(self, size + _Count, 2u))
		{
			WideCopy((char*)StringData(self, 2u) + size, (char*)StringData(_Right, 2u) + _Roff, _Count);
			SetWideStringLength(self, size + _Count);
		}
		return self;
	}

	internal unsafe static std.br* aks(std.br* self, char* _Ptr, uint _Count)
	{
		if (IsInside(self, _Ptr))
		{
			return aks(self, self, (uint)(_Ptr - (char*)StringData(self, 2u)), _Count);
		}
		uint size = *(uint*)((byte*)self + 16);
		if (uint.MaxValue - size <= _Count)
		{
			ThrowLengthError("string too long");
		}
		if (0u < _Count && GrowString(self, size + _Count, 2u))
		{
			WideCopy((char*)StringData(self, 2u) + size, _Ptr, _Count);
			SetWideStringLength(self, size + _Count);
		}
		return self;
	}

	/// <summary>
	/// wstring::insert(off, right, roff, count). The tail from _Off moves up first; when _Right is
	/// self, the source is found again in the moved characters.
	/// </summary>
	internal unsafe static std.br* ajp(std.br* self, uint _Off, std.br* _Right, uint _Roff, uint _Count)
	{
		uint size = *(uint*)((byte*)self + 16);
		uint rightSize = *(uint*)((byte*)_Right + 16);
		if (size < _Off || rightSize < _Roff)
		{
			ThrowOutOfRange();
		}
		if (rightSize - _Roff < _Count)
		{
			_Count = rightSize - _Roff;
		}
		if (uint.MaxValue - size <= _Count)
		{
			ThrowLengthError("string too long");
		}
		if (0u < _Count && GrowString(self, size + _Count, 2u))
		{
			char* data = (char*)StringData(self, 2u);
			wmemmove(data + _Off + _Count, data + _Off, size - _Off);
			if (self != _Right)
			{
				WideCopy(data + _Off, (char*)StringData(_Right, 2u) + _Roff, _Count);
			}
			else if (_Roff + _Count <= _Off)
			{
				wmemmove(data + _Off, data + _Roff, _Count);
			}
			else if (_Off <= _Roff)
			{
				wmemmove(data + _Off, data + _Roff + _Count, _Count);
			}
			else
			{
				// The source straddles _Off: its head stayed in place, its tail moved up.
				uint head = _Off - _Roff;
				wmemmove(data + _Off, data + _Roff, head);
				wmemmove(data + _Off + head, data + _Off + _Count, _Count - head);
			}
			SetWideStringLength(self, size + _Count);
		}
		return self;
	}

	/// <summary>
	/// string::assign(ptr, count). _Ptr may point into self's own characters.
	/// </summary>
	internal unsafe static std.bh* akg(std.bh* self, sbyte* _Ptr, uint _Count)
	{
		sbyte* data = (sbyte*)StringData(self, 1u);
		if (IsInside(self, _Ptr))
		{
			uint off = (uint)(_Ptr - data);
			uint size = *(uint*)((byte*)self + 16);
			if (size - off < _Count)
			{
				_Count = size - off;
			}
			NarrowCopy(data, _Ptr, _Count);
			SetStringLength(self, _Count, 1u);
		}
		else if (GrowString(self, _Count, 1u))
		{
			NarrowCopy((sbyte*)StringData(self, 1u), _Ptr, _Count);
			SetStringLength(self, _Count, 1u);
		}
		return self;
	}

	/// <summary>
	/// vector&lt;wstring&gt;::_Reserve: makes room for _Count more elements. When the free room is
	/// smaller, the elements move to a new buffer of CalculateGrowth(size + _Count).
	/// </summary>
	internal unsafe static void acx(std.cp* self, uint _Count)
	{
		uint size = VectorSize(self);
		if (VectorMaxSize(self) - _Count < size)
		{
			ThrowLengthError("vector<T> too long");
		}
		size += _Count;
		if (size <= VectorCapacity(self))
		{
			return;
		}
		uint capacity = CalculateGrowth(self, size);
		std.cu* allocator = (std.cu*)((byte*)self + 12);
		std.br* buffer = Allocate(allocator, capacity);
		std.br* first = *(std.br**)self;
		std.br* last = *(std.br**)((byte*)self + 4);
		std.br* dest = buffer;
		for (std.br* item = first; item != last; item = (std.br*)((byte*)item + 28))
		{
			ConstructMoved(allocator, dest, item);
			dest = (std.br*)((byte*)dest + 28);
		}
		if (first != null)
		{
			DestroyRange(self, first, last);
			Deallocate(allocator, first, VectorCapacity(self));
		}
		OrphanAll((std._Container_base0*)self);
		*(std.br**)((byte*)self + 8) = (std.br*)((byte*)buffer + capacity * 28);
		*(std.br**)((byte*)self + 4) = dest;
		*(std.br**)self = buffer;
	}

	/// <summary>
	/// _Allocate&lt;wstring&gt;: raw room for _Count strings.
	/// </summary>
	internal unsafe static std.br* aej(uint _Count, int valueType)
	{
		return (std.br*)AllocateElements(_Count, 28u);
	}

	/// <summary>
	/// _Allocate&lt;wchar_t&gt;: raw room for _Count characters.
	/// </summary>
	internal unsafe static char* aek(uint _Count, int valueType)
	{
		return (char*)AllocateElements(_Count, 2u);
	}

	/// <summary>
	/// Copy-constructs [_First, _Last) into the raw memory at _Dest and returns the end of the
	/// copies. If a copy fails, the ones already made are destroyed.
	/// </summary>
	internal unsafe static std.br* aeu(std.br* _First, std.br* _Last, std.br* _Dest, std.cu* _Al, int valueType, std._Nonscalar_ptr_iterator_tag category)
	{
		std.br* next = _Dest;
		try
		{
			for (; _First != _Last; _First = (std.br*)((byte*)_First + 28))
			{
				ConstructCopy(_Al, _Dest, _First);
				_Dest = (std.br*)((byte*)_Dest + 28);
			}
		}
		catch
		{
			for (; next != _Dest; next = (std.br*)((byte*)next + 28))
			{
				DestroyElement(_Al, next);
			}
			throw;
		}
		return _Dest;
	}

	/// <summary>
	/// AtlThrow: raises the HRESULT as a managed exception whose HResult is hr.
	/// </summary>
	internal static void afu(int hr)
	{
		throw new COMException("ATL error 0x" + hr.ToString("X8"), hr);
	}

	// _Myptr(): the inline buffer while the capacity is below 16 bytes' worth, else the heap block.
	private unsafe static void* StringData(void* self, uint elementSize)
	{
		if (16u / elementSize <= *(uint*)((byte*)self + 20))
		{
			return *(void**)self;
		}
		return self;
	}

	// _Eos(): sets the size and writes the terminator.
	private unsafe static void SetStringLength(void* self, uint newSize, uint elementSize)
	{
		*(uint*)((byte*)self + 16) = newSize;
		byte* end = (byte*)StringData(self, elementSize) + newSize * elementSize;
		for (uint i = 0u; i < elementSize; i++)
		{
			end[i] = 0;
		}
	}

	// _Grow(): makes room for newSize elements, keeping the current ones; false for an empty
	// result. max_size is uint.MaxValue / elementSize - 1.
	private unsafe static bool GrowString(void* self, uint newSize, uint elementSize)
	{
		uint maxSize = uint.MaxValue / elementSize - 1u;
		if (maxSize < newSize)
		{
			ThrowLengthError("string too long");
		}
		if (*(uint*)((byte*)self + 20) < newSize)
		{
			CopyString(self, newSize, *(uint*)((byte*)self + 16), elementSize, maxSize);
		}
		else if (newSize == 0u)
		{
			SetStringLength(self, 0u, elementSize);
		}
		return 0u < newSize;
	}

	// _Copy(): moves the first oldLength elements to a new heap block of at least newSize. The
	// capacity is rounded up to the allocation mask and grows by at least half.
	private unsafe static void CopyString(void* self, uint newSize, uint oldLength, uint elementSize, uint maxSize)
	{
		uint inline = 16u / elementSize;
		uint capacity = *(uint*)((byte*)self + 20);
		uint newCapacity = newSize | (inline - 1u);
		if (maxSize < newCapacity)
		{
			newCapacity = newSize;
		}
		else if (capacity / 2u > newCapacity / 3u)
		{
			newCapacity = capacity <= maxSize - capacity / 2u ? capacity + capacity / 2u : maxSize;
		}
		void* block;
		try
		{
			block = AllocateElements(newCapacity + 1u, elementSize);
		}
		catch (OutOfMemoryException)
		{
			newCapacity = newSize;
			block = AllocateElements(newCapacity + 1u, elementSize);
		}
		void* data = StringData(self, elementSize);
		if (0u < oldLength)
		{
			memmove(block, data, oldLength * elementSize);
		}
		if (inline <= capacity)
		{
			delete(data);
		}
		*(void**)self = block;
		*(uint*)((byte*)self + 20) = newCapacity;
		SetStringLength(self, oldLength, elementSize);
	}

	// _Allocate(): operator new for count elements; bad_alloc when the size overflows or the
	// allocation fails.
	private unsafe static void* AllocateElements(uint count, uint elementSize)
	{
		void* block = null;
		if (uint.MaxValue / elementSize < count || (block = @new(count * elementSize)) == null)
		{
			throw new OutOfMemoryException("bad allocation");
		}
		return block;
	}

	private static void ThrowOutOfRange()
	{
		throw new ArgumentOutOfRangeException(null, "invalid string position");
	}

	private static void ThrowLengthError(string message)
	{
		throw new InvalidOperationException(message);
	}
}
