/*
 * Tests SaveGameCodec, which stores a byte block behind a four-byte little-endian size, and
 * SaveGameFile, whose file begins with such a block. A positive size gives the length of the
 * packed bitstream that follows. A negative size means the block is kept raw with that many bytes.
 * Round trips cover empty, short, zero-filled and mixed data, and damaged blocks and files must
 * throw InvalidDataException.
 */
extern alias ObmeLia;
using System;
using System.IO;
using System.Linq;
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
        // 0xFFFFFFFA is −6: ABABAB does not shrink, so its 6 bytes follow unchanged.
        Assert.Equal(new byte[] { 0xFA, 0xFF, 0xFF, 0xFF, 0x41, 0x42, 0x41, 0x42, 0x41, 0x42 },
            SaveGameCodec.Compress(Encoding.ASCII.GetBytes("ABABAB")));
        Assert.Equal("ABABAB", Encoding.ASCII.GetString(SaveGameCodec.Decompress(new byte[] { 6, 0, 0, 0, 0x82, 0x08, 0x45, 0x01 })));
    }

    [Fact]
    public void DamagedBlocksAreRefused()
    {
        // Too short, raw size past the end, a back-reference before the start, a bitstream cut off.
        Assert.Throws<InvalidDataException>(() => SaveGameCodec.Decompress(new byte[3]));
        // 0xFFFFFFF0 is −16, a raw block of 16 bytes with only 1 byte present.
        Assert.Throws<InvalidDataException>(() => SaveGameCodec.Decompress(new byte[] { 0xF0, 0xFF, 0xFF, 0xFF, 1 }));
        Assert.Throws<InvalidDataException>(() => SaveGameCodec.Decompress(new byte[] { 6, 0, 0, 0, 0x01, 0, 0, 0 }));
        Assert.Throws<InvalidDataException>(() => SaveGameCodec.Decompress(new byte[] { 60, 0, 0, 0, 0x82 }));
    }

    [Fact]
    public void BlankSaveGameIsSavedLoadedAndADamagedOneRefused()
    {
        // A unique name in the temp folder keeps runs apart, and the finally block removes the
        // file and its .bak.
        string path = Path.Combine(Path.GetTempPath(), "obme-" + Guid.NewGuid().ToString("N") + ".gld");
        try
        {
            SaveGameFile blank = SaveGameFile.CreateBlank();
            uint player = SaveGameFile.ModuleBase + 5334648u;
            blank.WriteUInt16(player + 200 + 10, 7);
            int name = blank.AddName("Müller");
            blank.Save(path);
            // The second save finds an existing file, so a .bak is expected after it, and no .tmp
            // may be left behind.
            blank.Save(path);
            Assert.True(File.Exists(path + ".bak"));
            Assert.False(File.Exists(path + ".tmp"));

            byte[] content = File.ReadAllBytes(path);
            SaveGameFile loaded = SaveGameFile.Load(path);
            Assert.Equal(122, loaded.BlockCount);
            Assert.Equal(7, loaded.ReadUInt16(player + 200 + 10));
            Assert.Equal("Müller", loaded.GetName(name));
            // Serialize gives back the file byte for byte, so loading and saving again changes
            // nothing.
            Assert.Equal(content, loaded.Serialize());
            // The first packed block goes through the codec: its stored bytes decode to 52 bytes.
            Assert.Equal(52, SaveGameCodec.Decompress(content.Skip(4).Take(BitConverter.ToInt32(content, 0)).ToArray()).Length);

            // A byte too many, a file cut short, a packed size that does not fit its block.
            Assert.Throws<InvalidDataException>(() => SaveGameFile.Parse(content.Concat(new byte[1]).ToArray()));
            Assert.Throws<InvalidDataException>(() => SaveGameFile.Parse(content.Take(content.Length - 1).ToArray()));
            byte[] damaged = (byte[])content.Clone();
            damaged[4]++;
            Assert.Throws<InvalidDataException>(() => SaveGameFile.Parse(damaged));
        }
        finally
        {
            foreach (string file in new[] { path, path + ".bak" })
                File.Delete(file);
        }
    }
}
