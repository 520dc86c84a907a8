extern alias ObmeLia;
using System;
using System.IO;
using System.Text;
using ObmeLia::ObmeLia.Controller;
using Xunit;

public class SaveGameCodecTests
{
    [Fact]
    public void BlocksRoundTripPackedAndRaw()
    {
        var random = new Random(7);
        byte[] mixed = new byte[70000];
        for (int i = 0; i < mixed.Length; i++)
            mixed[i] = (byte)(i % 300 < 200 ? i % 13 : random.Next(256));
        foreach (byte[] data in new[] { new byte[0], Encoding.ASCII.GetBytes("ABABAB"), new byte[52], mixed })
            Assert.Equal(data, SaveGameCodec.Decompress(SaveGameCodec.Compress(data)));
        // Repeats pack into a bitstream; data that does not shrink is stored raw with a negative size.
        Assert.True(BitConverter.ToInt32(SaveGameCodec.Compress(new byte[52]), 0) > 0);
        Assert.Equal(new byte[] { 0xFA, 0xFF, 0xFF, 0xFF, 0x41, 0x42, 0x41, 0x42, 0x41, 0x42 },
            SaveGameCodec.Compress(Encoding.ASCII.GetBytes("ABABAB")));
        Assert.Equal("ABABAB", Encoding.ASCII.GetString(SaveGameCodec.Decompress(new byte[] { 6, 0, 0, 0, 0x82, 0x08, 0x45, 0x01 })));
    }

    [Fact]
    public void DamagedBlocksAreRefused()
    {
        // Too short, raw size past the end, a back-reference before the start, a bitstream cut off.
        Assert.Throws<InvalidDataException>(() => SaveGameCodec.Decompress(new byte[3]));
        Assert.Throws<InvalidDataException>(() => SaveGameCodec.Decompress(new byte[] { 0xF0, 0xFF, 0xFF, 0xFF, 1 }));
        Assert.Throws<InvalidDataException>(() => SaveGameCodec.Decompress(new byte[] { 6, 0, 0, 0, 0x01, 0, 0, 0 }));
        Assert.Throws<InvalidDataException>(() => SaveGameCodec.Decompress(new byte[] { 60, 0, 0, 0, 0x82 }));
    }
}
