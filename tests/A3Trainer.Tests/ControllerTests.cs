extern alias A3Trainer;
using System;
using System.Collections.Generic;
using System.Linq;
using A3Trainer::A3_Trainer.Controller;
using A3Trainer::A3_Trainer.Model;
using Xunit;

/// <summary>Game memory as a sparse byte map; bytes never written are unreadable.</summary>
sealed class FakeMemory : IGameMemory, IGameCode
{
    internal readonly Dictionary<uint, byte> Bytes = new Dictionary<uint, byte>();
    internal uint? NextBlock;

    public byte[] Read(uint address, int length)
    {
        byte[] data = new byte[length];
        for (int i = 0; i < length; i++)
            if (!Bytes.TryGetValue(address + (uint)i, out data[i])) return null;
        return data;
    }

    public void Write(uint address, byte[] data)
    {
        for (int i = 0; i < data.Length; i++) Bytes[address + (uint)i] = data[i];
    }

    public uint? AllocateExecutable(int size)
    {
        uint? block = NextBlock;
        if (block != null) Write(block.Value, new byte[size]);
        return block;
    }

    public bool WriteCode(uint address, byte[] data) { Write(address, data); return true; }
}

public class ControllerTests
{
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
            Assert.Equal(new byte[] { 0xFE }, writes[record + 0x282]);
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
        Assert.Equal(new byte[] { 3, 4, 0xE8, 0xFF }, writes[0x5000 + 8 + 0xCC]);
        Assert.Equal(BitConverter.GetBytes((short)1974), writes[0xC02550 + 852 + 0x16A]);
    }

    [Fact]
    public void TransferRequestsAreRefusedWithoutTargetClubSameClubOrTheExpectedCall()
    {
        var memory = new FakeMemory { NextBlock = 0x30000000 };
        var transfers = new TransferInjector(memory, memory, 0x401000);
        ClubKey own = new ClubKey(1, 0), other = new ClubKey(1, 1);
        Assert.Equal(TransferInjector.RequestResult.NoClub, transfers.Request(5, own, new ClubKey(0, 3), 0, false));
        Assert.Equal(TransferInjector.RequestResult.SameClub, transfers.Request(5, own, own, 0, false));
        // Unreadable or foreign code at the call site: nothing is installed.
        Assert.Equal(TransferInjector.RequestResult.HookFailed, transfers.Request(5, own, other, 0, false));
        memory.Write(0x401000, new byte[] { 0x90, 0, 0, 0, 0 });
        Assert.Equal(TransferInjector.RequestResult.HookFailed, transfers.Request(5, own, other, 0, false));
        Assert.Null(transfers.PendingPlayer());
        Assert.Equal(TransferInjector.Outcome.None, transfers.TakeOutcome());

        memory.Write(0x401000, new byte[] { 0xE8 }.Concat(BitConverter.GetBytes((int)(A3Addresses.DayEndFunction - 0x401005))).ToArray());
        Assert.Equal(TransferInjector.RequestResult.Requested, transfers.Request(5, own, other, 1000, false));
        Assert.Equal(5, transfers.PendingPlayer());
        // A second request reuses the stub; while pending there is no outcome.
        memory.NextBlock = null;
        Assert.Equal(TransferInjector.RequestResult.Requested, transfers.Request(6, own, other, 1000, false));
        Assert.Equal(6, transfers.PendingPlayer());
        Assert.Equal(TransferInjector.Outcome.None, transfers.TakeOutcome());
        memory.Write(0x30000000 + 8, new byte[] { 0, 0, 0, 0, 3, 0, 0, 0 });
        Assert.Equal(TransferInjector.Outcome.SquadFull, transfers.TakeOutcome());
        Assert.Equal(TransferInjector.Outcome.None, transfers.TakeOutcome());
    }

    [Fact]
    public void InterviewEffectsNeedTheGameAndShowEachAnswerOnce()
    {
        var memory = new FakeMemory { NextBlock = 0x30000000 };
        var effects = new InterviewEffects(memory, memory);
        // Without a game nothing is installed, and resetting or ticking does no harm.
        Assert.False(effects.SetEnabled(true));
        effects.Reset();
        effects.Tick();
        Assert.False(effects.Enabled);

        uint site = A3Addresses.InterviewCallSite;
        byte[] original = new byte[] { 0xE8 }.Concat(BitConverter.GetBytes((int)(A3Addresses.InterviewFunction - site - 5))).ToArray();
        memory.Write(site, original);
        memory.Write(A3Addresses.InterviewText, new byte[A3Addresses.InterviewTextSize]);
        Assert.True(effects.SetEnabled(true));
        Assert.True(effects.Enabled);
        // Counter 0: no answer given yet, nothing is written.
        effects.Tick();
        Assert.Equal(0, memory.Read(A3Addresses.InterviewText, 1)[0]);
        memory.Write(0x30000000 + 16, new[] { 1, 0, -2, 0 }.SelectMany(BitConverter.GetBytes).ToArray());
        memory.Write(0x30000000 + 8, BitConverter.GetBytes(1));
        effects.Tick();
        Assert.Equal("Wirkung: Mannschaft +1, Fans 0, Vorstand -2, Presse 0",
            System.Text.Encoding.ASCII.GetString(memory.Read(A3Addresses.InterviewText, 53)));
        // The same answer is not written again, so the game may use the text meanwhile.
        memory.Write(A3Addresses.InterviewText, new byte[1]);
        effects.Tick();
        Assert.Equal(0, memory.Read(A3Addresses.InterviewText, 1)[0]);
        effects.Reset();
        Assert.Equal(original, memory.Read(site, 5));
        Assert.False(effects.Enabled);
    }
}
