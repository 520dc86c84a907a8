/*
 * Exercises PlayerCodec on a table of two 852-byte records with no game attached: Read decodes
 * record 1, a Clone is edited, and Changes yields writes that are collected by address. Record 1
 * sits at 0xC02550 + 852 in the game, and working-copy fields sit 8 bytes past the cache entry.
 */
extern alias A3Trainer;
using System;
using System.Linq;
using A3Trainer::A3_Trainer.Controller;
using A3Trainer::A3_Trainer.Model;
using Xunit;

public class ControllerTests
{
    /// <summary>
    /// Cache entry 0 means no working copy, so Changes writes only to the record.
    /// </summary>
    static Player Read(byte[] table, uint cacheEntry)
    {
        Player player = PlayerCodec.FromRecord(table, 852, 1);
        player.CacheEntry = cacheEntry;
        return player;
    }

    [Fact]
    public void ChangesKeepForeignBitsAndReachTheWorkingCopyOnlyWhenThereIsOne()
    {
        byte[] table = new byte[2 * 852];
        table[852 + 0x21C] = 120;   // strength
        table[852 + 0x21A] = 0xC5;  // skin 1, beard 1, two bits of something else
        table[852 + 0x282] = 0xF1;  // right foot, reputation 0, four other bits
        foreach (uint cache in new uint[] { 0, 0x5000 })
        {
            Player original = Read(table, cache), edited = original.Clone();
            Assert.Empty(PlayerCodec.Changes(original, edited, 1998, 0xF1, 0xC5));
            edited.Strength = 130;
            edited.Foot = 2;
            edited.Reputation = 3;
            edited.Beard = 8;
            edited.NationalPlayer = true;
            var writes = PlayerCodec.Changes(original, edited, 1998, 0xF1, 0xC5).ToDictionary(w => w.Address, w => w.Data);
            uint record = 0xC02550 + 852;
            // The low nibble 0x1 (foot 1, reputation 0) becomes 0xE, with foot 2 in bits 0–1 and
            // reputation 3 in bits 2–3, while the high nibble 0xF is kept.
            Assert.Equal(new byte[] { 0xFE }, writes[record + 0x282]);
            // Beard 1 in bits 2–5 becomes 8 (0x20); skin 1 and the top bits 0xC0 stay, so 0xC0 |
            // 0x20 | 0x01 = 0xE1.
            Assert.Equal(new byte[] { 0xE1 }, writes[record + 0x21A]);
            Assert.Equal(new byte[] { 130 }, writes[record + 0x21C]);
            Assert.Equal(BitConverter.GetBytes(0x80u), writes[record + 0x1B0]);
            // Strength and flags exist in the working copy as well; foot and looks do not.
            Assert.Equal(cache == 0 ? 4 : 6, writes.Count);
            if (cache != 0) Assert.Equal(new byte[] { 130 }, writes[cache + 8 + 0x02]);
        }
    }

    [Fact]
    public void WorkingCopyWinsAndItsBirthYearCountsFromTheBaseYear()
    {
        byte[] table = new byte[2 * 852], compact = new byte[208];
        table[852 + 0x21C] = 120;
        BitConverter.GetBytes((short)1970).CopyTo(table, 852 + 0x16A);
        compact[0x02] = 125;
        compact[0xCC] = 3; compact[0xCD] = 4;
        BitConverter.GetBytes((short)-25).CopyTo(compact, 0xCE);
        Player player = Read(table, 0x5000);
        PlayerCodec.ApplyCompact(player, compact, 1998);
        Assert.Equal(125, player.Strength);
        Assert.Equal(new GameDate(1973, 4, 3), player.BirthDate);
        Player edited = player.Clone();
        edited.BirthDate = new GameDate(1974, 4, 3);
        var writes = PlayerCodec.Changes(player, edited, 1998, 0, 0).ToDictionary(w => w.Address, w => w.Data);
        // Year 1974 is stored as 1974 − 1998 = −24, little-endian 0xE8 0xFF, after day 3 and month
        // 4; the record gets the absolute year.
        Assert.Equal(new byte[] { 3, 4, 0xE8, 0xFF }, writes[0x5000 + 8 + 0xCC]);
        Assert.Equal(BitConverter.GetBytes((short)1974), writes[0xC02550 + 852 + 0x16A]);
    }
}
