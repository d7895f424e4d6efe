using Xunit;
public class SmokeTests
{
    [Fact]
    public unsafe void Starts()
    {
        Assert.Equal(4, System.IntPtr.Size);
        Assert.Equal(1, Module1.initialized);
        Assert.Equal(1440 - 240, 1200);
        Assert.Equal(823, Module1.MulDiv(1920, 9, 21));
    }
}
