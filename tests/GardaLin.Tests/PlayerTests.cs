/*
 * Drives the player holder end to end. The constructor writes a YUV4MPEG2 clip of 50 frames at 25
 * fps, which is 2 s of 64x48 4:2:0 pictures. It then builds a three-slot callback table from
 * delegates and hands it to CreatePlayer. Each test calls holder functions and polls with WaitFor
 * until the callbacks or state catch up. Dispose releases the player, frees the holder and the
 * table, and deletes the clip. xUnit builds a fresh instance for each test, so each test gets its
 * own clip write and player.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

// The player holder against Debian's LibVLC, on a 2 s 64x48 clip that the test writes.
public unsafe class PlayerTests : IDisposable
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void OpenVideo(int width, int height, uint fourcc);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CloseVideo();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ChangedState(int state);

    /// <summary>
    /// The delegates are kept in fields so they stay reachable while native code holds the function
    /// pointers made from them.
    /// </summary>
    private readonly OpenVideo openVideo;
    private readonly CloseVideo closeVideo;
    private readonly ChangedState changedState;
    private readonly void** sink;
    private readonly VLCPlayerHolder* holder;
    private readonly string clip = Path.Combine(Path.GetTempPath(), "gardalin-clip.y4m");
    /// <summary>
    /// Written from player callbacks; closes is bumped with Interlocked, and the test thread polls
    /// these through WaitFor.
    /// </summary>
    private int width, height, closes, playingSeen;
    private uint fourcc;

    public PlayerTests()
    {
        using (FileStream file = File.Create(clip))
        {
            byte[] header = Encoding.ASCII.GetBytes("YUV4MPEG2 W64 H48 F25:1 Ip A1:1 C420jpeg\n");
            byte[] frame = Encoding.ASCII.GetBytes("FRAME\n");
            // Each 4:2:0 picture is one full-size luma plane plus two quarter-size chroma planes:
            // 64*48*3/2 = 4608 bytes.
            byte[] picture = new byte[64 * 48 * 3 / 2];
            for (int i = 0; i < picture.Length; i++)
            {
                // A repeating nonzero pattern, so a decoded frame shows up as nonzero bytes in the
                // frame buffer check.
                picture[i] = (byte)(i * 7);
            }
            file.Write(header, 0, header.Length);
            for (int i = 0; i < 50; i++)
            {
                file.Write(frame, 0, frame.Length);
                file.Write(picture, 0, picture.Length);
            }
        }
        openVideo = (w, h, f) => { width = w; height = h; fourcc = f; };
        closeVideo = () => Interlocked.Increment(ref closes);
        changedState = state => { if (state == 3) playingSeen = 1; };
        // 12 bytes holds three 4-byte function pointers, in the order open, close, state change,
        // which is the order the holder reads them.
        sink = (void**)Marshal.AllocHGlobal(12);
        sink[0] = Marshal.GetFunctionPointerForDelegate(openVideo).ToPointer();
        sink[1] = Marshal.GetFunctionPointerForDelegate(closeVideo).ToPointer();
        sink[2] = Marshal.GetFunctionPointerForDelegate(changedState).ToPointer();
        holder = Module1.CreatePlayer((tagVLCPlayerHolderEventSink*)sink);
    }

    public void Dispose()
    {
        // ControlsAnswerAndReleasedPlayerIsNotReady has already released the player twice, so this
        // third release also has to be harmless.
        Module1.ReleasePlayer(holder);
        Module1.free(holder);
        Marshal.FreeHGlobal((IntPtr)sink);
        File.Delete(clip);
    }

    private static void WaitFor(Func<bool> condition)
    {
        // Polls up to 1000 times at 10 ms, about 10 s, then asserts once more so that a timeout
        // fails the test.
        for (int i = 0; i < 1000 && !condition(); i++)
        {
            Thread.Sleep(10);
        }
        Assert.True(condition());
    }

    private int Add(string path)
    {
        // Pinning a string gives a null-terminated UTF-16 pointer that stays valid for the
        // duration of the call.
        fixed (char* text = path)
        {
            return Module1.Add(holder, text);
        }
    }

    [Fact]
    public void PlaysTheClipIntoTheFrameBuffer()
    {
        Assert.Equal(0, Add(clip));
        Assert.Equal(1, Module1.GetCount(holder));
        Assert.Equal(0, Module1.SetPlaybackMode(holder, 1));
        Assert.Equal(0, Module1.Play(holder));
        // State 3 is the value changedState records as playingSeen, and width is set once
        // openVideo has fired.
        WaitFor(() => Module1.GetState(holder) == 3 && playingSeen == 1 && width != 0);
        Assert.Equal(64, width);
        Assert.Equal(48, height);
        Assert.Equal(0x32335652u, fourcc);

        long value;
        Assert.Equal(0, Module1.GetLength(holder, &value));
        // 50 frames at 25 fps is 2000 ms; the range allows for rounding by the player.
        Assert.InRange(value, 1900L, 2100L);
        WaitFor(() =>
        {
            void* plane;
            byte* frame = (byte*)Module1.LockFrame(holder, &plane);
            int lit = 0;
            // Only reads when LockFrame returns the same pointer it stored in plane; 64*48*4 bytes
            // covers the picture at 4 bytes per pixel, and the loop ORs every byte together.
            for (int i = 0; frame == plane && i < 64 * 48 * 4; i++)
            {
                lit |= frame[i];
            }
            return lit != 0;
        });

        Assert.Equal(0, Module1.SetTime(holder, 1000L));
        WaitFor(() => { long time; Module1.GetTime(holder, &time); return time >= 1000L; });
        Assert.Equal(0, Module1.Pause(holder));
        WaitFor(() => Module1.GetState(holder) == 4);
        Assert.Equal(0, Module1.SetAudioDelay(holder, 250000L));
        Assert.Equal(250000L, Module1.GetAudioDelay(holder));
        Assert.Equal(0, Module1.Stop(holder));
        Assert.Equal(5, Module1.GetState(holder));
        // closeVideo fires asynchronously after Stop, so the test waits for it.
        WaitFor(() => closes > 0);

        // Index 5 is past the single item, and the count stays at 1.
        Module1.RemoveAt(holder, 5);
        Assert.Equal(1, Module1.GetCount(holder));
        Module1.RemoveAt(holder, 0);
        Assert.Equal(0, Module1.GetCount(holder));
    }

    [Fact]
    public void AddTurnsPathsIntoUtf8MrlsAndKeepsLocations()
    {
        Assert.Equal(0, Add("/tmp/caf\u00e9 clip.y4m"));
        Assert.Equal(0, Add("v4l2:///dev/video0"));
        // Reads the media list straight from offset 16 of the holder to inspect the stored MRLs.
        libvlc_media_list_t* list = *(libvlc_media_list_t**)((byte*)holder + 16);
        // A bare path becomes a file MRL, with é encoded as UTF-8 %C3%A9 and the space as %20.
        Assert.Equal("file:///tmp/caf%C3%A9%20clip.y4m", Marshal.PtrToStringAnsi((IntPtr)Module1.libvlc_media_get_mrl(Module1.libvlc_media_list_item_at_index(list, 0))));
        Assert.Equal("v4l2:///dev/video0", Marshal.PtrToStringAnsi((IntPtr)Module1.libvlc_media_get_mrl(Module1.libvlc_media_list_item_at_index(list, 1))));
    }

    [Fact]
    public void ControlsAnswerAndReleasedPlayerIsNotReady()
    {
        Assert.Equal(0, Module1.SetVolume(holder, 40));
        // The requested volume is cached at offset 20 of the holder.
        Assert.Equal(40, *(int*)((byte*)holder + 20));
        int volume;
        Assert.Equal(0, Module1.GetVolume(holder, &volume));
        Assert.Equal(40, volume);
        Assert.Equal(0, Module1.SetMute(holder, 1));

        Module1.ReleasePlayer(holder);
        // A repeated release is accepted; afterwards, the pointers at offsets 4 and 8 are both
        // null.
        Module1.ReleasePlayer(holder);
        Assert.True(*(void**)((byte*)holder + 4) == null && *(void**)((byte*)holder + 8) == null);
        // The cached volume still answers without a player; another volume cannot be set.
        Assert.Equal(0, Module1.SetVolume(holder, 40));
        Assert.Equal(unchecked((int)0x80004005), Module1.SetVolume(holder, 50));
        long value = 7L;
        Assert.Equal(unchecked((int)0x80004005), Module1.GetTime(holder, &value));
        // A failing GetTime leaves the output untouched, which is why the test pre-fills it with
        // 7.
        Assert.Equal(7L, value);
        Assert.Equal(unchecked((int)0x80004005), Module1.Play(holder));
        Assert.Equal(unchecked((int)0x80004005), Add(clip));
        Assert.Equal(0, Module1.GetCount(holder));
        Assert.Equal(0, Module1.GetState(holder));
        // SetAudioDelay reports failure as -1, unlike the other calls, which return 0x80004005.
        Assert.Equal(-1, Module1.SetAudioDelay(holder, 1L));
        Assert.Equal(0L, Module1.GetAudioDelay(holder));
    }
}
