/*
 * Checks what the module start leaves behind and how the exit tables behave, using Module1's
 * members directly. Entries turns an encoded begin/end pair into a slot count. The first test
 * checks flags and the per-process table. The other two tests push function pointers through
 * _atexit_helper into a private table and into the app-domain table. The shared ran list records
 * the order in which callbacks fire.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;

// The C++/CLI module's start, run by Module1's static constructor, and its exit tables.
public unsafe class ModuleStartTests
{
    /// <summary>
    /// Static and shared by every test in the class, so AppDomainTableRunsLastEntryFirstThenIsFreed
    /// clears it before use.
    /// </summary>
    private static readonly List<string> ran = new List<string>();

    private static void First() { ran.Add("first"); }

    private static void Second() { ran.Add("second"); }

    /// <summary>
    /// Decodes both pointers and divides their byte distance by 4, so each slot counts as one
    /// 4-byte pointer; for example, 132 bytes gives 33.
    /// </summary>
    private static int Entries(void** begin, void** end)
    {
        return (int)((byte*)Module1.DecodePointer(end) - (byte*)Module1.DecodePointer(begin)) / 4;
    }

    [Fact]
    public void StartSetsUpTheTablesTheLockAndTheFactoriesEntry()
    {
        Assert.Equal(1, Module1.initialized);
        Assert.True(Module1.aao);
        Assert.True(Module1.GetInitializationFlag());
        Assert.Equal(c.Progress.State.Completed, Module1.thirdProgressState);
        Assert.Equal(c.Progress.State.Completed, Module1.fourthProgressState);
        Assert.Equal(1, Module1.aar);
        Assert.True(Module1.IsLockInitialized());
        // The per-process table holds aht, the static CAtlReleaseManagedClassFactories' destructor.
        Assert.Equal(32u, Module1.abd);
        Assert.Equal(1, Entries(Module1.abe, Module1.abf));
        Assert.True(*(void**)Module1.DecodePointer(Module1.abe) == (void*)(delegate*<void>)&Module1.aht);
    }

    [Fact]
    public void ExitTableGrowsFrom32EntriesAndRefusesNull()
    {
        uint size = 32u;
        // 128 bytes is 32 slots of 4 bytes, matching size; begin is stored encoded, as the helper
        // expects, and an empty table starts with end equal to begin.
        void** begin = (void**)Module1.EncodePointer(Marshal.AllocHGlobal(128).ToPointer());
        void** end = begin;
        // A null function is rejected with -1 before anything is stored.
        Assert.Equal(-1, Module1._atexit_helper(null, &size, &end, &begin));
        for (int i = 0; i < 33; i++)
        {
            // The 33rd call overflows the 32 slots and makes the helper grow the table.
            Assert.Equal(0, Module1._atexit_helper(&First, &size, &end, &begin));
        }
        Assert.Equal(64u, size);
        Assert.Equal(33, Entries(begin, end));
        // Frees whatever block begin holds after the calls, since begin and end were passed by
        // address and may have been replaced.
        Marshal.FreeHGlobal((IntPtr)Module1.DecodePointer(begin));
    }

    [Fact]
    public void AppDomainTableRunsLastEntryFirstThenIsFreed()
    {
        ran.Clear();
        // The helper writes through these pointers, and static fields are movable, so C# requires
        // them to be pinned.
        fixed (uint* size = &Module1.__exit_list_size_app_domain)
        fixed (void*** end = &Module1.__onexitend_app_domain)
        fixed (void*** begin = &Module1.__onexitbegin_app_domain)
        {
            Module1._atexit_helper(&First, size, end, begin);
            Module1._atexit_helper(&Second, size, end, begin);
        }
        Module1._app_exit_callback();
        Assert.Equal(new[] { "second", "first" }, ran);
        Assert.Equal(0u, Module1.__exit_list_size_app_domain);
        // A second call after the table is emptied runs nothing, so ran keeps its two entries.
        Module1._app_exit_callback();
        Assert.Equal(2, ran.Count);
        Assert.Equal(1, Module1._initatexit_app_domain());
    }
}
