/*
 * Checks Hex dropping an odd last digit, Pattern turning "??" into null, and Slice clamping past
 * the end or returning empty.
 */
extern alias ELRIRIXPatch;
using ELRIRIXPatch::ELRIRIXPatch;
using Xunit;

public class BytesTests
{
    [Fact]
    public void HexPatternsAndSlicesFollowTheirRules()
    {
        Assert.Equal(new byte[] { 0x8B, 0x0A }, "8b0a1".Hex());
        Assert.Equal(new byte?[] { 0x6A, null, 0x03 }, "6a??03".Pattern());
        byte[] ten = "00010203040506070809".Hex();
        Assert.Equal(new byte[] { 8, 9 }, ten.Slice(8, 4));
        Assert.Empty(ten.Slice(12, 2));
    }
}
