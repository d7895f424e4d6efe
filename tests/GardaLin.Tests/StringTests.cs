/*
 * Runs the wide string, narrow string and vector routines on storage declared on the stack. The
 * helpers read the raw layout: Read picks heap or inline characters and checks the terminator,
 * Make pins a managed string for construction, and Capacity reads the capacity word. Each test
 * builds a value, applies one or more Module1 operations, often with a source that lies inside the
 * target itself, and checks the text and capacity. Exceptions are expected as
 * ArgumentOutOfRangeException for bad offsets and InvalidOperationException for oversized
 * requests.
 */
using System;
using Xunit;

// The VS2010 wstring, string and vector<wstring> code, on native storage.
public unsafe class StringTests
{
    internal static string Read(std.br* text)
    {
        // A capacity of 8 or more at offset 20 means the first word points to heap characters;
        // otherwise the characters sit inline at the start of the storage.
        char* data = 8u <= *(uint*)((byte*)text + 20) ? *(char**)text : (char*)text;
        // Requires a terminator at index size, where the size is read from offset 16.
        Assert.Equal('\0', data[*(int*)((byte*)text + 16)]);
        return new string(data, 0, *(int*)((byte*)text + 16));
    }

    internal static std.br* Make(std.br* text, string value)
    {
        fixed (char* chars = value)
        {
            return Module1.ConstructWideString(text, chars);
        }
    }

    private static uint Capacity(void* text)
    {
        return *(uint*)((byte*)text + 20);
    }

    [Fact]
    public void AssignMovesFromInlineToHeapAndGrowsByHalf()
    {
        std.br text;
        Make(&text, "short");
        Assert.Equal(7u, Capacity(&text));
        fixed (char* chars = "twenty characters!!!")
        {
            Module1.AssignWideString(&text, chars);
        }
        Assert.Equal("twenty characters!!!", Read(&text));
        // 20 rounded up to the mask 7.
        Assert.Equal(23u, Capacity(&text));
        fixed (char* chars = "thirty characters, not more!!!")
        {
            Module1.AssignWideString(&text, chars);
        }
        // 30 | 7 = 31 is less than 23 + 23 / 2 = 34.
        Assert.Equal(34u, Capacity(&text));
        Module1.DestroyWideString(&text);
        // Destroying returns the storage to its inline state with capacity 7.
        Assert.Equal(7u, Capacity(&text));
    }

    [Fact]
    public void AssignFromInsideSelfKeepsThePart()
    {
        std.br text;
        Make(&text, "hello wide world");
        // Takes 4 characters from offset 6 of itself: "hello wide world" gives "wide".
        Module1.acq(&text, &text, 6u, 4u);
        Assert.Equal("wide", Read(&text));
        char* data = *(char**)&text;
        // The source pointer lies in the string's own buffer, and the test expects only "ide", the
        // text that follows data+1, for a count of 100.
        Module1.acq(&text, data + 1, 100u);
        Assert.Equal("ide", Read(&text));
        std.br* self = &text;
        // Offset 3 is past the 2 characters of "ab", so the call throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => { std.br other; Make(&other, "ab"); Module1.acq(self, &other, 3u, 1u); });
        Module1.DestroyWideString(&text);
    }

    [Fact]
    public void AppendOfSelfReadsTheGrownBuffer()
    {
        std.br text;
        Make(&text, "abcde");
        // "abcde" outgrows the inline capacity of 7 as it doubles, so the source must be read
        // correctly after the buffer grows.
        Module1.AppendWideString(&text, &text);
        Assert.Equal("abcdeabcde", Read(&text));
        // Appends the 2 characters at indexes 8 and 9, "de", taken from its own buffer.
        Module1.aks(&text, *(char**)&text + 8, 2u);
        Assert.Equal("abcdeabcdede", Read(&text));
        Module1.DestroyWideString(&text);
    }

    [Theory]
    [InlineData(4u, 0u, 2u, "abcdabef")]    // source before the insertion point
    [InlineData(1u, 3u, 2u, "adebcdef")]    // source after it, moved up
    [InlineData(2u, 1u, 3u, "abbcdcdef")]   // source straddling it
    public void InsertOfSelfFindsTheMovedSource(uint offset, uint sourceOffset, uint count, string expected)
    {
        std.br text;
        Make(&text, "abcdef");
        // Trace for the third case: insert at 2 the 3 characters from offset 1, "bcd", into
        // "abcdef" to get "ab"+"bcd"+"cdef".
        Module1.ajp(&text, offset, &text, sourceOffset, count);
        Assert.Equal(expected, Read(&text));
        Module1.DestroyWideString(&text);
    }

    [Fact]
    public void TooLongOrOutOfRangeThrowsAndKeepsTheString()
    {
        std.br text;
        std.br* self = Make(&text, "abc");
        // An oversized count throws before anything changes, and offset 4 is past the size of 3,
        // so the text stays "abc".
        Assert.Throws<InvalidOperationException>(() => Module1.acq(self, (char*)self + 100, 2147483647u));
        Assert.Throws<ArgumentOutOfRangeException>(() => Module1.InsertWideString(self, 4u, self));
        Assert.Equal("abc", Read(&text));
    }

    [Fact]
    public void FindSkipsFalseStartsAndMatchesEmptyPatterns()
    {
        std.br text;
        Make(&text, "a:/b://c://");
        fixed (char* pattern = "://")
        {
            // ":/b" at index 1 is a false start; the first full "://" is at 4, and from 5 the next
            // one is at 8.
            Assert.Equal(4u, Module1.FindWideString(&text, pattern, 0u, 3u));
            Assert.Equal(8u, Module1.FindWideString(&text, pattern, 5u, 3u));
            Assert.Equal(uint.MaxValue, Module1.FindWideString(&text, pattern, 9u, 3u));
            // An empty pattern matches at the size, 11, but not at 12, which is past the end.
            Assert.Equal(11u, Module1.FindWideString(&text, pattern, 11u, 0u));
            Assert.Equal(uint.MaxValue, Module1.FindWideString(&text, pattern, 12u, 0u));
        }
        Module1.DestroyWideString(&text);
    }

    [Fact]
    public void MoveStealsTheHeapBlockAndCopiesInlineText()
    {
        std.br source, target;
        Make(&source, "a heap string here");
        char* block = *(char**)&source;
        Make(&target, "x");
        Module1.MoveAssignWideString(&target, &source);
        // The target takes over the source's heap block pointer, and the source is left empty.
        Assert.True(block == *(char**)&target);
        Assert.Equal("", Read(&source));
        Make(&source, "inline");
        Module1.MoveAssignWideString(&target, &source);
        Assert.Equal("inline", Read(&target));
        // Inline text is copied instead, so the target ends with the inline capacity 7.
        Assert.Equal(7u, Capacity(&target));
    }

    [Fact]
    public void NarrowAssignGrowsAndTakesItsOwnPart()
    {
        std.bh text;
        // The trailing \0 makes the bytes a null-terminated string for ConstructNarrowString; the
        // 21 characters come out at capacity 31.
        byte[] bytes = System.Text.Encoding.ASCII.GetBytes("sixteen or more bytes\0");
        fixed (byte* chars = bytes)
        {
            Module1.ConstructNarrowString(&text, (sbyte*)chars);
        }
        Assert.Equal(31u, Capacity(&text));
        sbyte* data = *(sbyte**)&text;
        // Assigns the 2 characters "or" from its own buffer at offset 8; the block stays in place,
        // and the terminator is written at index 2.
        Module1.akg(&text, data + 8, 2u);
        Assert.Equal("or", new string(data, 0, (int)Module1.NarrowStringSize(&text)));
        Assert.Equal(0, data[2]);
        Module1.DestroyNarrowString(&text);
    }

    [Fact]
    public void PushBackCopiesAnElementOfTheSameVectorWhileGrowing()
    {
        std.cp vector;
        std.br text;
        Module1.ConstructVector(&vector);
        Make(&text, "first element on the heap");
        Module1.PushBackCopy(&vector, &text);
        Module1.DestroyWideString(&text);
        uint[] capacities = new uint[5];
        for (int i = 0; i < 5; i++)
        {
            // A full vector reallocates the buffer that element 0 is read from.
            Module1.PushBackCopy(&vector, Module1.VectorElementAt(&vector, 0u));
            capacities[i] = Module1.VectorCapacity(&vector);
        }
        // Each growth takes the larger of the needed size and capacity + capacity / 2, so 1, 2, 3,
        // 4 grow to 2, 3, 4, 6, and 6 then holds the sixth element.
        Assert.Equal(new uint[] { 2, 3, 4, 6, 6 }, capacities);
        Assert.Equal(6u, Module1.VectorSize(&vector));
        for (uint i = 0; i < 6u; i++)
        {
            Assert.Equal("first element on the heap", Read(Module1.VectorElementAt(&vector, i)));
        }
        Module1.acx(&vector, 4u);
        Assert.Equal(10u, Module1.VectorCapacity(&vector));
        // 10 + 10 / 2 = 15, which covers the requested 11.
        Assert.Equal(15u, Module1.CalculateGrowth(&vector, 11u));
        std.cp* full = &vector;
        // A request of this size throws InvalidOperationException instead of allocating.
        Assert.Throws<InvalidOperationException>(() => Module1.acx(full, 153391689u));

        std.cp moved;
        // Constructing from another vector empties the source, and the elements move to the new
        // vector.
        Module1.ConstructVector(&moved, &vector);
        Assert.Equal(0u, Module1.VectorSize(&vector));
        Assert.Equal("first element on the heap", Read(Module1.VectorElementAt(&moved, 5u)));
        Module1.TidyVector(&moved);
        // TidyVector leaves the first pointer null.
        Assert.True(*(void**)&moved == null);
    }
}
