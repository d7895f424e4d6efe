/*
 * Tests the module's ATL helpers by calling Module1's static methods on structs in stack memory
 * and checking the raw bytes at fixed offsets. The helpers covered are the string conversions, the
 * conversion buffer, the BSTR and VARIANT copies, the handle and registry key moves, the letterbox
 * rectangle, HRESULT_FROM_WIN32, the GUID conversion and CanRunManagedCode. The last test changes
 * the static DllMain reason fields, so it puts them back in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

// ATL's conversions, COM holders and helpers, and the module's small rules.
public unsafe class AtlTests
{
    /// <summary>
    /// Copies the converted narrow text into a byte array, using the length that NarrowLength
    /// measures.
    /// </summary>
    private static byte[] Narrow(ATL.jc* conversion)
    {
        sbyte* text = Module1.NarrowConversionValue(conversion);
        byte[] bytes = new byte[Module1.NarrowLength(text)];
        Marshal.Copy((IntPtr)text, bytes, 0, bytes.Length);
        return bytes;
    }

    [Fact]
    public void WideToUtf8UsesTheInlineBufferThenTheHeap()
    {
        ATL.jc conversion;
        fixed (char* text = "h\u00e9\u20ac\ud83d\ude00")
        {
            Module1.ConstructNarrowConversion(&conversion, text, 65001u);
        }
        // A short result stays in the conversion's own storage, which starts 4 bytes into the
        // struct.
        Assert.True(Module1.NarrowConversionValue(&conversion) == (sbyte*)((byte*)&conversion + 4));
        Assert.Equal(Encoding.UTF8.GetBytes("h\u00e9\u20ac\ud83d\ude00"), Narrow(&conversion));
        Module1.DestroyNarrowConversion(&conversion);

        string longText = new string('x', 40);
        fixed (char* text = longText)
        {
            Module1.ConstructNarrowConversion(&conversion, text, 3u);
        }
        // 41 characters ask for 164 bytes, more than the 128 inline.
        Assert.True(Module1.NarrowConversionValue(&conversion) != (sbyte*)((byte*)&conversion + 4));
        Assert.Equal(Encoding.ASCII.GetBytes(longText), Narrow(&conversion));
        Module1.DestroyNarrowConversion(&conversion);

        // A null input leaves the value null rather than pointing at an empty string.
        Module1.ConstructNarrowConversion(&conversion, null, 65001u);
        Assert.True(Module1.NarrowConversionValue(&conversion) == null);
    }

    [Fact]
    public void Utf8ToWideRoundTripsAndAFailedConversionThrowsItsWin32Error()
    {
        ATL.jd conversion;
        byte[] bytes = Encoding.UTF8.GetBytes(new string('\u00e9', 100) + "\0");
        fixed (byte* text = bytes)
        {
            Module1.ConstructWideConversion(&conversion, (sbyte*)text, 65001u);
            Assert.Equal(new string('\u00e9', 100), new string(Module1.WideConversionValue(&conversion)));
            Module1.DestroyWideConversion(&conversion);

            // Code page 1252 is not served here: ERROR_INVALID_PARAMETER as an HRESULT.
            ATL.jd* failing = &conversion;
            // The pointers are copied to plain locals because a lambda may not use a fixed local
            // or take the address of a local.
            sbyte* input = (sbyte*)text;
            COMException error = Assert.Throws<COMException>(() => Module1.ConstructWideConversion(failing, input, 1252u));
            Assert.Equal(unchecked((int)0x80070057), error.HResult);
        }
    }

    [Fact]
    public void ConversionBufferRejectsBadArgumentsAndReturnsToTheFixedBuffer()
    {
        sbyte* fixedBuffer = stackalloc sbyte[8];
        sbyte* buffer = fixedBuffer;
        // A null buffer pointer, a negative length and a null fixed buffer each fail with
        // E_INVALIDARG.
        Assert.Equal(unchecked((int)0x80070057), Assert.Throws<COMException>(() => Module1.AllocateConversionBuffer(null, 4, fixedBuffer, 8)).HResult);
        sbyte** pointer = &buffer;
        Assert.Equal(unchecked((int)0x80070057), Assert.Throws<COMException>(() => Module1.AllocateConversionBuffer(pointer, -1, fixedBuffer, 8)).HResult);
        Assert.Equal(unchecked((int)0x80070057), Assert.Throws<COMException>(() => Module1.AllocateConversionBuffer(pointer, 4, null, 8)).HResult);

        Module1.AllocateConversionBuffer(&buffer, 16, fixedBuffer, 8);
        Assert.True(buffer != fixedBuffer);
        buffer[0] = 42;
        // Growing from 16 to 4000 bytes keeps the byte already written, and the test expects the
        // last new byte to read as zero.
        Module1.AllocateConversionBuffer(&buffer, 4000, fixedBuffer, 8);
        Assert.Equal(42, buffer[0]);
        Assert.Equal(0, buffer[3999]);
        // Asking for no more than the fixed size again switches the pointer back to the caller's
        // stack buffer.
        Module1.AllocateConversionBuffer(&buffer, 8, fixedBuffer, 8);
        Assert.True(buffer == fixedBuffer);
    }

    [Fact]
    public void BstrAndVariantCopiesOwnTheirStrings()
    {
        // The six bytes are the UTF-16 text "A\0B", so the test can check that the copy keeps the
        // embedded null and the byte length of 6.
        byte[] bytes = { 65, 0, 0, 0, 66, 0 };
        ATL.CComBSTR source, copy;
        fixed (byte* text = bytes)
        {
            *(char**)&source = Module1.SysAllocStringByteLen((sbyte*)text, 6u);
        }
        Module1.CopyBstr(&copy, &source);
        Assert.True(*(char**)&copy != *(char**)&source);
        Assert.Equal(6u, Module1.SysStringByteLen(*(char**)&copy));
        Assert.Equal("A\0B", new string(*(char**)&copy, 0, 3));
        ATL.CComBSTR none = default(ATL.CComBSTR);
        // Copying from a holder with a null BSTR leaves the target null.
        Module1.CopyBstr(&copy, &none);
        Assert.True(Module1.IsBstrNull(&copy));

        ATL.CComVariant variant = default(ATL.CComVariant), target = default(ATL.CComVariant);
        *(ushort*)&variant = 8;
        *(char**)((byte*)&variant + 8) = *(char**)&source;
        // The source variant has type 8 and a BSTR at +8, and the copy must point at its own
        // string.
        Module1.CopyVariant(&target, &variant);
        Assert.Equal(8, *(ushort*)&target);
        Assert.True(*(char**)((byte*)&target + 8) != *(char**)&source);
        Assert.Equal("A\0B", new string(*(char**)((byte*)&target + 8), 0, 3));

        ATL.CComVariant bad = default(ATL.CComVariant);
        *(ushort*)&bad = 0x48;
        ATL.CComVariant* result = &target;
        ATL.CComVariant* badSource = &bad;
        // The copy rejects type 0x48 and throws 0x80020008.
        int hr = Assert.Throws<COMException>(() => Module1.CopyVariant(result, badSource)).HResult;
        Assert.Equal(unchecked((int)0x80020008), hr);
        // After the failure the target holds type 10 and keeps the failing HRESULT at +8.
        Assert.Equal(10, *(ushort*)&target);
        Assert.Equal(hr, *(int*)((byte*)&target + 8));
    }

    [Fact]
    public void HandleAndKeyMovesLeaveTheSourceEmpty()
    {
        ATL.CHandle handle, movedHandle;
        Module1.AttachHandle(&handle, (void*)0x1234);
        Module1.MoveHandle(&movedHandle, &handle);
        Assert.True(Module1.DetachHandle(&movedHandle) == (void*)0x1234);
        // After the move the source handle is empty, so Detach on it returns null.
        Assert.True(Module1.DetachHandle(&handle) == null);

        ATL.CRegKey key, movedKey;
        Module1.AttachRegKey(&key, (HKEY__*)0x80000001);
        *(int*)((byte*)&key + 4) = 0x20019;
        Module1.MoveRegKey(&movedKey, &key);
        Assert.True(Module1.DetachRegKey(&movedKey) == (HKEY__*)0x80000001);
        Assert.True(*(void**)&key == null);
        // Moving the key clears both the key at +0 and the 32-bit field at +4 of the source.
        Assert.Equal(0, *(int*)((byte*)&key + 4));
    }

    /// <summary>
    /// For 4:3 in 1920x1080 the height fills at 1080, the width is 1440 and (1920 - 1440) / 2 = 240
    /// on each side. For 21:9 the width fills and 1920 * 9 / 21 is about 822.9, which these rows
    /// expect as a height of 823 from a top of 128.
    /// </summary>
    [Theory]
    [InlineData(4, 3, 240, 0, 1680, 1080)]
    [InlineData(21, 9, 0, 128, 1920, 951)]
    public void LetterboxCentresTheBox(int cx, int cy, int left, int top, int right, int bottom)
    {
        tagSIZE aspect = new tagSIZE { cx = cx, cy = cy };
        tagRECT destination = new tagRECT { right = 1920, bottom = 1080 };
        tagRECT result;
        Assert.Equal(0, Module1.LetterboxRect(&aspect, &destination, &result));
        Assert.Equal(new[] { left, top, right, bottom }, new[] { result.left, result.top, result.right, result.bottom });
    }

    [Fact]
    public void LetterboxReportsItsErrors()
    {
        tagRECT destination = new tagRECT { right = 1920, bottom = 1080 };
        tagRECT result;
        tagSIZE aspect = new tagSIZE { cx = 4, cy = 3 };
        // A null result pointer gives E_POINTER, a zero cy gives E_INVALIDARG and a very large cx
        // gives E_FAIL.
        Assert.Equal(unchecked((int)0x80004003), Module1.LetterboxRect(&aspect, &destination, null));
        aspect.cy = 0;
        Assert.Equal(unchecked((int)0x80070057), Module1.LetterboxRect(&aspect, &destination, &result));
        aspect = new tagSIZE { cx = 2000000000, cy = 1 };
        Assert.Equal(unchecked((int)0x80004005), Module1.LetterboxRect(&aspect, &destination, &result));
    }

    [Fact]
    public void SmallRules()
    {
        // Win32 code 122 becomes 0x80070000 | 0x7A, zero stays zero, and a value that is already a
        // failure HRESULT passes through unchanged.
        Assert.Equal(unchecked((int)0x8007007A), Module1.HRESULT_FROM_WIN32(122u));
        Assert.Equal(0, Module1.HRESULT_FROM_WIN32(0u));
        Assert.Equal(unchecked((int)0x80004005), Module1.HRESULT_FROM_WIN32(0x80004005u));

        Guid expected = Guid.NewGuid();
        byte[] bytes = expected.ToByteArray();
        fixed (byte* guid = bytes)
        {
            // The 16 bytes are laid out the way Guid.ToByteArray writes them, so the round trip
            // must give the same Guid.
            Assert.Equal(expected, Module1.ToGuid((_GUID*)guid));
        }

        Assert.True(Module1.CanRunManagedCode());
        try
        {
            Module1.__native_dllmain_reason = 1u;
            // A DllMain reason other than uint.MaxValue blocks managed code until
            // __native_vcclrit_reason is set as well.
            Assert.False(Module1.CanRunManagedCode());
            Module1.__native_vcclrit_reason = 1u;
            Assert.True(Module1.CanRunManagedCode());
        }
        finally
        {
            Module1.__native_dllmain_reason = uint.MaxValue;
            Module1.__native_vcclrit_reason = uint.MaxValue;
        }
    }
}
