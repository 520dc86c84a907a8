extern alias ObmeLia;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ObmeLia::AnstossTrainer.Shared;
using ObmeLia::ObmeLia.Controller;
using ObmeLia::ObmeLia.Model;
using Xunit;
using AddressType = ObmeLia::ObmeLia.Model.PlayerEnums.AddressType;
using Country = ObmeLia::ObmeLia.Model.PlayerEnums.Country;

// The trainer finds the game by its process name, so no two stand-ins may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The controllers against the game stand-in holding stubs/a2-sample.txt.</summary>
public class GameControllerTests
{
    internal static readonly string Sample = File.ReadAllText(Path.Combine(GameStandIn.Root, "stubs", "a2-sample.txt"));

    /// <summary>The sample with the additions of one screen (stubs/a2-PART.txt), whose lines win.</summary>
    internal static string SampleWith(string part)
    {
        return Sample + File.ReadAllText(Path.Combine(GameStandIn.Root, "stubs", "a2-" + part + ".txt"));
    }

    internal static ProcessMemory Attach(GameStandIn game, out bool attached, out bool isGog)
    {
        var memory = new ProcessMemory();
        Process process = Process.GetProcessesByName(game.Process.ProcessName).Single(p => p.Id == game.Process.Id);
        attached = memory.AttachGame(process, out isGog);
        return memory;
    }

    [Fact]
    public void AttachesToTheSampleAndReadsTrainersClubsAndLeagues()
    {
        using (var game = new GameStandIn("anstoss2", Sample))
        {
            ProcessMemory memory = Attach(game, out bool attached, out bool isGog);
            Assert.True(attached);
            Assert.False(isGog);
            Assert.Same(GameBuild.Original, memory.Build);
            Assert.Same(PersistentLayout.Original, memory.Layout);

            // The order table puts Mitspieler 2 first; a place without an entry is its own id.
            var trainers = CoachController.GetActiveTrainers(memory, false, AddressType.OWN);
            Assert.Equal(new[] { "0 Max Mustermann 16/1", "1 Erika Beispiel 14/1" },
                trainers.Select(t => t.Key + " " + t.Value.Firstname + " " + t.Value.Lastname + " " + (int)t.Value.CurrentCountry + "/" + t.Value.CurrentClubId));
            Assert.Equal(new[] { 2, 1, 4 }, new[] { 0, 1, 3 }.Select(i => CoachController.MitspielerIdOf(memory, i)));

            var clubs = new ClubController(memory, false, AddressType.ALL, true).EntityList;
            Assert.Equal(new[] { "FC Musterstadt 14/1", "SV Beispielhausen 14/2", "Teststadt United 16/1", "Sporting Exemplo 51/0" },
                clubs.Select(c => c.ClubName + " " + (int)c.Country + "/" + c.Id));
            Assert.Equal(3, new ClubController(memory, false, AddressType.ALL, false).EntityList.Count);

            LeagueSettings league = new LeagueController(memory, false, AddressType.OWN).League;
            Assert.Equal(Country.Deutschland, league.MainCountry);
            Assert.True(league.WithDismissals);
            Assert.Equal(new[] { Country.England }, league.ActiveBonusCountries.ToArray());
            // Max coaches in England, so it can't be switched off; the others have no clubs.
            Assert.Equal("Max Mustermann trainiert dort einen Verein.", league.BonusCountries[0].ToggleBlockedReason);
            Assert.All(league.BonusCountries.Skip(1), c => Assert.StartsWith("Keine Vereine", c.ToggleBlockedReason));
        }
    }

    [Fact]
    public void TrainerRulesForOffersAndNextSeasonClubs()
    {
        using (var game = new GameStandIn("anstoss2", Sample))
        {
            ProcessMemory memory = Attach(game, out bool attached, out bool isGog);
            // Erika (index 1) has three contract years and no clause: the clause is set in the game.
            var erika = new CoachController(memory, false, AddressType.OWN, 1);
            Assert.False(erika.Coach.CanNegotiateOffers);
            Assert.True(erika.EnsureCanNegotiateOffers());
            Assert.True(erika.Coach.HasReleaseClause);
            Assert.Equal(1, memory.ReadByte("0x857821"));
            // Max's contract ends within two years, so nothing is written for him.
            var max = new CoachController(memory, false, AddressType.OWN, 0);
            Assert.True(max.EnsureCanNegotiateOffers());
            Assert.Equal(0, memory.ReadByte("0x859179"));

            // Erika coaches FC Musterstadt, Max takes over SV Beispielhausen next season.
            Assert.False(CoachController.IsEligibleNextSeasonClub(memory, Country.Deutschland, 1));
            Assert.False(CoachController.IsEligibleNextSeasonClub(memory, Country.Deutschland, 2));
            Assert.True(CoachController.IsEligibleNextSeasonClub(memory, Country.England, 2));
            memory.Detach();
            Assert.Null(CoachController.IsEligibleNextSeasonClub(memory, Country.England, 2));
            Assert.Empty(CoachController.GetActiveTrainers(memory, false, AddressType.OWN));
        }
    }

    [Fact]
    public void GoalLimitsAreLiftedAndRestoredOnlyWhereTheCodeIsAsExpected()
    {
        using (var game = new GameStandIn("anstoss2", Sample))
        {
            ProcessMemory memory = Attach(game, out bool attached, out bool isGog);
            var patch = new GoalLimitPatch(memory);
            Assert.True(patch.IsSupported);
            Assert.False(patch.IsEnabled);
            Assert.True(patch.SetEnabled(true));
            Assert.True(patch.IsEnabled);
            Assert.Equal(new byte[] { 0x83, 0xF8, 0x7F, 0x7E, 0x05, 0xB8, 0x7F, 0x00 }, memory.ReadBytesAtAddress(0x5F2BD3, 8));
            Assert.Equal(new byte[] { 0xEB }, memory.ReadBytesAtAddress(0x5F2C14, 1));
            Assert.True(patch.SetEnabled(false));
            Assert.Equal(new byte[] { 0x0A, 0x7E, 0x05, 0xB8, 0x0A }, memory.ReadBytesAtAddress(0x5F2BD5, 5));
            Assert.Equal(new byte[] { 0x7E }, memory.ReadBytesAtAddress(0x5F2E74, 1));

            // An unknown byte at one site leaves all three alone.
            memory.WriteBytesAtAddress(0x5F2E74, new byte[] { 0x90 });
            Assert.False(patch.SetEnabled(true));
            Assert.True(patch.SetEnabled(false));
            Assert.Equal(0x7E, memory.ReadBytesAtAddress(0x5F2C14, 1)[0]);
        }
    }
}
