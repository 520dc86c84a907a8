/*
 * Checks rules of the model and controller code without a running game: league standings built
 * from a results grid, short jumps resolved by X86Assembler in both directions, hexadecimal
 * address sums, and the 19-character limit on club names.
 */
extern alias ObmeLia;
using System;
using System.Linq;
using ObmeLia::ObmeLia.Controller;
using ObmeLia::ObmeLia.Model;
using Xunit;

public class ModelRuleTests
{
    [Fact]
    public void LeagueStandingsFollowTheGridAndAWrittenOrder()
    {
        // Three clubs listed A, B, C, every grid cell starting with no result; 1152 = 24 × 24 × 2
        // gives each home/away pair of indices below 24 two goal cells, as the index (home * 24 +
        // away) * 2 below uses.
        var table = new LeagueTable
        {
            ClubIds = new short[] { 5, 6, 7 }, ClubNames = new[] { "A", "B", "C" }, Licences = new byte[] { 0, 0x80, 0 },
            Grid = Enumerable.Repeat(LeagueTable.NoResult, 1152).ToArray(), Mode = LeagueMode.Simulated
        };
        // Only C has played: 2:2 at home against A. Ties keep the list order.
        table.Grid[(2 * 24 + 0) * 2] = 2;
        table.Grid[(2 * 24 + 0) * 2 + 1] = 2;
        // The draw gives A and C one game and one point each, and B, with no games, comes last.
        Assert.Equal(new[] { "A 1 1 2:2", "C 1 1 2:2", "B 0 0 0:0" },
            table.Standings().Select(r => r.Name + " " + r.Games + " " + r.Points + " " + r.GoalsFor + ":" + r.GoalsAgainst));
        // Club 6 is B, the only club with a nonzero licence byte.
        Assert.True(table.Standings().Single(r => r.ClubId == 6).LicenceRefused);

        // The expected table fits each club playing the other two twice: B wins all four games (4
        // × 3 = 12), C wins its two against A (2 × 3 = 6), and A wins none.
        table.SetResults(new[] { 1, 2, 0 });
        Assert.Equal(new[] { "B 4 12", "C 4 6", "A 4 0" }, table.Standings().Select(r => r.Name + " " + r.Games + " " + r.Points));
        // Without results the table keeps the order of the club list.
        table.Mode = LeagueMode.NoResults;
        Assert.Equal(new[] { 0, 1, 2 }, table.Standings().Select(r => r.ListPosition));
        // WriteOrder returns false here, given no memory and no controller.
        Assert.False(LeagueTables.WriteOrder(null, null, table, new[] { 0, 1, 2 }));
    }

    [Fact]
    public void AssemblerResolvesShortJumpsBothWaysAndRefusesBadOnes()
    {
        var a = new X86Assembler();
        a.Mark("top");
        a.Jump(0x74, "end");
        a.Emit(0x90);
        a.Jump(0xEB, "top");
        a.Dword(0x11223344);
        a.Mark("end");
        // Trace: the jump at 0 ends at 2 and end is at 9, so 9 − 2 = 7; the jump at 3 ends at 5
        // and top is at 0, so 0 − 5 = −5, written as 0xFB; the dword follows little-endian.
        Assert.Equal(new byte[] { 0x74, 0x07, 0x90, 0xEB, 0xFB, 0x44, 0x33, 0x22, 0x11 }, a.ToArray());

        a.Jump(0x75, "nowhere");
        // A label that is never marked makes ToArray throw.
        Assert.Throws<InvalidOperationException>(() => a.ToArray());
        var far = new X86Assembler();
        far.Jump(0xEB, "far");
        far.Emit(new byte[128]);
        far.Mark("far");
        // The jump ends at 2 and far sits at 130, a distance of 128, one past 127, the largest
        // signed byte.
        Assert.Throws<InvalidOperationException>(() => far.ToArray());
        // The overconfidence stub is built through it and fits its 224 code bytes.
        Assert.Equal(256, OverconfidenceRule.BuildStub(0x30000000, 0x6F3D30).Length);
    }

    [Fact]
    public void HexSumsAndLimitedNames()
    {
        // 0x423690 + 0x3140 = 0x4267D0, with the second argument read as hex without a prefix.
        Assert.Equal("0x4267D0", Tools.SumHex("0x423690", "3140"));
        Assert.Equal("0x10", Tools.SumHex("8", "", "0X8"));
        // The offset is also added in hex: 0x3940 + 0x10.
        Assert.Equal("0x3950", Addresses.Create(new System.Collections.Generic.KeyValuePair<Enum, string>(LeagueEnums.AddressKey.MAIN_COUNTRY, "3940"))
            .WithOffset("10")[LeagueEnums.AddressKey.MAIN_COUNTRY]);

        // A name is cut to 19 characters; the same name again raises no change.
        var club = new Club();
        int changes = 0;
        club.PropertyChanged += (s, e) => changes++;
        club.ClubName = "Eine sehr lange Vereinsbezeichnung";
        club.ClubName = "Eine sehr lange Vereinsbezeichnung";
        Assert.Equal("Eine sehr lange Ver", club.ClubName);
        Assert.Equal(1, changes);
    }
}
