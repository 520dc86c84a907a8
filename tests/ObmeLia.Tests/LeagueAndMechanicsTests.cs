/*
 * Drives the Ligen and Spielmechaniken screens of a Trainer attached to a GameStandIn process that
 * holds the sample plus its leagues additions. The tests check the bytes each control writes into
 * that process. Open attaches, fills the menu from the active trainers and clicks a screen's item.
 * All, Find and ComboBeside locate controls by text or by position. CallTarget follows a call
 * instruction to the stub the trainer placed there, whose header lies 32 bytes before its code.
 * The tests cover league tables, cup titles, bonus countries, mechanic patches and hooks with
 * their revert on close, refused switches, and job offers.
 */
extern alias ObmeLia;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ObmeLia::AnstossTrainer.Shared;
using ObmeLia::ObmeLia.Controller;
using ObmeLia::ObmeLia.Model;
using Xunit;
using AddressType = ObmeLia::ObmeLia.Model.PlayerEnums.AddressType;
using Trainer = ObmeLia::ObmeLia.Trainer;

/// <summary>
/// The Ligen and Spielmechaniken screens as the trainer joins them, against the game stand-in
/// holding stubs/a2-sample.txt; controls are used the way a user would.
/// </summary>
public class LeagueAndMechanicsTests
{
    /// <summary>Opens a screen through its menu item on a trainer attached to the stand-in.</summary>
    private static Trainer Open(GameStandIn game, string menuItem)
    {
        // The Trainer owns the ProcessMemory used for every read and write below. Callers dispose
        // the trainer.
        var trainer = new Trainer();
        Process process = Process.GetProcessesByName(game.Process.ProcessName).Single(p => p.Id == game.Process.Id);
        Assert.True(trainer.Memory.AttachGame(process, out bool isGog));
        // The menu is refreshed with the trainers read from the attached game before any item is
        // clicked.
        trainer.RefreshTrainerMenu(CoachController.GetActiveTrainers(trainer.Memory, false, AddressType.OWN));
        Menu(trainer, menuItem).PerformClick();
        return trainer;
    }

    /// <summary>
    /// Only top-level menu items are searched, matched by Name rather than by their displayed text.
    /// </summary>
    private static ToolStripItem Menu(Trainer trainer, string name) =>
        trainer.MainMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Name == name);

    /// <summary>
    /// Needs exactly one control of that type with exactly that text anywhere below root.
    /// </summary>
    private static T Find<T>(Control root, string text) where T : Control =>
        All(root).OfType<T>().Single(c => c.Text == text);

    /// <summary>
    /// Yields every descendant depth first, each parent before its children, without root itself.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<Control> All(Control root) =>
        root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>A click as the button receives it from the user.</summary>
    private static void Click(Control button) =>
        typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { EventArgs.Empty });

    /// <summary>
    /// The combo box must share the label's container and sit 3 pixels higher than the label, on
    /// the label's row. Exactly one may match.
    /// </summary>
    private static ComboBox ComboBeside(Control root, string label) =>
        All(root).OfType<ComboBox>().Where(c => c.Parent == Find<Label>(root, label).Parent && c.Top == Find<Label>(root, label).Top - 3).Single();

    private static uint CallTarget(ProcessMemory memory, uint site)
    {
        byte[] call = memory.ReadBytesAtAddress(site, 5);
        // 0xE8 is the x86 call with a 32-bit relative displacement.
        Assert.Equal(0xE8, call[0]);
        // The displacement counts from the end of the 5-byte instruction. For example, E8 A0 ED 0F
        // 00 at 0x4C36EB gives 0x4C36EB + 5 + 0x000FEDA0 = 0x5C2490, the function the speech list
        // hook keeps.
        return (uint)(site + 5 + BitConverter.ToInt32(call, 1));
    }

    [Fact]
    public void TablesShowAndASimulatedOrderAndALicenceAreWritten()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("leagues")))
        using (Trainer trainer = Open(game, "ligenToolStripMenuItem"))
        {
            var view = trainer.LeagueView;
            ComboBox league = All(view).OfType<ComboBox>().First();
            ListView table = All(view).OfType<ListView>().Single();
            Assert.Equal(new[] { "Deutschland – Bundesliga", "England – Division One" }, league.Items.Cast<string>());
            // Item text is the place, subitem 1 the club name and subitem 7 the points.
            Assert.Equal(new[] { "1 FC Musterstadt 3", "2 SV Beispielhausen 0" },
                table.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text + " " + i.SubItems[7].Text));
            // Reading Handle creates the list's window if it does not exist yet. The selections
            // below are made on a created control.
            Assert.NotEqual(IntPtr.Zero, table.Handle);
            // A played league keeps its order.
            Assert.False(Find<Button>(view, "Reihenfolge festlegen").Enabled);

            // Licence refused with 6 points deducted: record +245 of SV Beispielhausen.
            table.Items[1].Selected = true;
            Find<CheckBox>(view, "Lizenz verweigert").Checked = true;
            // Both controls write as soon as they change. No button is pressed before the byte is
            // read back.
            ComboBeside(view, "Punktabzug").SelectedIndex = 2;
            Assert.Equal(0x82, trainer.Memory.ReadBytesAtAddress(0x88850D, 1)[0]);

            // England's second level is simulated: Mockbury Town moves up to second place.
            league.SelectedIndex = 1;
            // Mockbury Town is third before the reorder.
            Assert.Equal(new[] { "Exampleton Rovers", "Sampleford City", "Mockbury Town" },
                table.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            table.Items[2].Selected = true;
            Click(Find<Button>(view, "Nach oben"));
            Click(Find<Button>(view, "Reihenfolge festlegen"));
            // Table 7 is read straight from memory, apart from the view, to confirm the written
            // order.
            LeagueTable written = LeagueTables.Read(trainer.Memory, FixedAddresses.For(trainer.Memory), 7);
            written.Mode = LeagueMode.Simulated;
            // Letters for the three clubs, in the club order of the read table, so Standings can
            // be printed. "M 6" in second place shows the move.
            written.ClubNames = new[] { "E", "S", "M" };
            Assert.Equal(new[] { "E 12", "M 6", "S 0" }, written.Standings().Select(r => r.Name + " " + r.Points));
            // The view shows the same points after it writes.
            Assert.Equal(new[] { "12", "6", "0" }, table.Items.Cast<ListViewItem>().Select(i => i.SubItems[7].Text));

            // Once the season is over no table is ordered any more.
            trainer.Memory.WriteBytesAtAddress(0x82666A, BitConverter.GetBytes((short)98));
            // Reloading reads the season value written just before, which locks the order button
            // again.
            Click(Find<Button>(view, "Werte neuladen"));
            Assert.False(Find<Button>(view, "Reihenfolge festlegen").Enabled);
        }
    }

    [Fact]
    public void CupTitlesOfACountryWithoutLeagueMoveBeforeTheDrawOnly()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("leagues")))
        using (Trainer trainer = Open(game, "ligenToolStripMenuItem"))
        {
            var view = trainer.LeagueView;
            // The three combo boxes are found by the labels beside them.
            ComboBox country = ComboBeside(view, "Land"), champion = ComboBeside(view, "Meister"), cupWinner = ComboBeside(view, "Pokalsieger");
            Assert.Equal("Portugal", country.Text);
            Assert.Equal("Clube Amostra", champion.Text);
            Assert.Equal("Atlético Modelo", cupWinner.Text);
            Label status = All(view).OfType<Label>().Single(l => l.Name == "CupStatus");

            // One club can't hold both titles.
            champion.SelectedIndex = 1;
            // The refused assignment leaves the champion byte at 0.
            Click(Find<Button>(view, "Übernehmen"));
            Assert.Equal("Meister und Pokalsieger müssen verschiedene Vereine sein.", status.Text);
            Assert.Equal(0, trainer.Memory.ReadBytesAtAddress(0x70309B, 1)[0]);

            // With the champion at index 1 (Atlético Modelo) and the cup winner at index 0 (Clube
            // Amostra), the two titles are swapped.
            cupWinner.SelectedIndex = 0;
            Click(Find<Button>(view, "Übernehmen"));
            Assert.StartsWith("Übernommen: Atlético Modelo ist Meister", status.Text);
            // Champion and cup winner rows and the pot entries have swapped their teams.
            Assert.Equal(new byte[] { 1 }, trainer.Memory.ReadBytesAtAddress(0x70309B, 1));
            // Each title's row now holds the other club's byte.
            Assert.Equal(new byte[] { 0 }, trainer.Memory.ReadBytesAtAddress(0x702A33, 1));
            Assert.Equal(new byte[] { 0x33, 0, 1, 0, 0x33, 0, 0, 0 }, trainer.Memory.ReadBytesAtAddress(0x700AA0, 8));

            // Drawn already: the inputs lock, and a late assignment is refused.
            trainer.Memory.WriteBytesAtAddress(0x82666A, BitConverter.GetBytes((short)20));
            // After the reload, the written season value marks the cup as drawn.
            Click(Find<Button>(view, "Werte neuladen"));
            Assert.False(champion.Enabled);
            Assert.StartsWith("Europapokal ist ausgelost", All(view).OfType<Label>().Single(l => l.Name == "SeasonStatus").Text);
            // Assign called directly, past the view, also refuses and returns -1.
            Assert.Equal(-1, EuropeanCupEntries.Assign(trainer.Memory, FixedAddresses.For(trainer.Memory), PlayerEnums.Country.Portugal, EuropeanCupEntries.Title.Champion, 0));
        }
    }

    [Fact]
    public void BonusCountriesAndDismissalsAreSavedOrRefusedWithTheReason()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("leagues")))
        using (Trainer trainer = Open(game, "spielmechanikenToolStripMenuItem"))
        {
            var view = trainer.MechanicsView;
            ProcessMemory memory = trainer.Memory;
            // Refusal reasons for bonus countries appear in this label.
            Label status = All(view).OfType<Label>().Single(l => l.Name == "LeagueStatus");
            Assert.Equal("Hauptland: Deutschland", All(view).OfType<Label>().Single(l => l.Text.StartsWith("Hauptland")).Text);

            Find<CheckBox>(view, "Entlassungen").Checked = false;
            // Unchecking writes 0 at once.
            Assert.Equal(0, memory.ReadBytesAtAddress(0x82663C, 1)[0]);

            // Max coaches in England and France has no clubs: both stay as they were.
            Find<CheckBox>(view, "England").Checked = false;
            // The status is the country name, "nicht umgeschaltet:", and the blocked reason that
            // LeagueController reports for that country.
            Assert.Equal("England nicht umgeschaltet: Max Mustermann trainiert dort einen Verein.", status.Text);
            // A refused switch puts the checkbox back to its previous state.
            Assert.True(Find<CheckBox>(view, "England").Checked);
            Find<CheckBox>(view, "Frankreich").Checked = true;
            Assert.StartsWith("Frankreich nicht umgeschaltet: Keine Vereine", status.Text);
            Assert.False(Find<CheckBox>(view, "Frankreich").Checked);
            // After both refusals, the eight bytes from 0x82663E are unchanged.
            Assert.Equal(new byte[] { 1, 0, 14, 0, 0, 0, 16, 0 }, memory.ReadBytesAtAddress(0x82663E, 8));

            // The game moves Max home and fills France's top league; then both switch.
            memory.WriteBytesAtAddress(0x859175, new byte[] { 14 });
            memory.WriteBytesAtAddress(0x7CBBE8 + 9 * 2536, new byte[] { 1 });
            // Reloading recomputes the blocked reasons from the bytes just written.
            Click(Find<Button>(view, "Werte neuladen"));
            Find<CheckBox>(view, "England").Checked = false;
            // A switch that goes through leaves the status empty.
            Assert.Equal("", status.Text);
            Assert.Equal(new byte[] { 0, 0 }, memory.ReadBytesAtAddress(0x82663E, 2));
            Assert.Equal(new byte[] { 0xFF, 0xFF }, memory.ReadBytesAtAddress(0x826644, 2));
            Find<CheckBox>(view, "Frankreich").Checked = true;
            // Turning France on writes three separate locations, all checked below.
            Assert.Equal(new byte[] { 1, 0 }, memory.ReadBytesAtAddress(0x82663E, 2));
            Assert.Equal(new byte[] { 20, 0 }, memory.ReadBytesAtAddress(0x826644, 2));
            Assert.Equal(new byte[] { 2, 0 }, memory.ReadBytesAtAddress(0x82664C, 2));
            // The job offer countries follow.
            Assert.Equal(new[] { "Deutschland", "Frankreich" }, ComboBeside(view, "Land").Items.Cast<object>().Select(i => ComboBeside(view, "Land").GetItemText(i)));
        }
    }

    [Fact]
    public void EachMechanicInstallsItsCodeAndClosingRevertsIt()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("leagues")))
        {
            Trainer trainer = Open(game, "spielmechanikenToolStripMenuItem");
            var view = trainer.MechanicsView;
            ProcessMemory memory = trainer.Memory;
            foreach (string text in new[] { "Quiz: richtige Antwort markieren", "Wirkung der Antworten anzeigen",
                "Wirkung der Antworten anwenden", "Torgrenzen aufheben", "Wirkung der Ansprachen anzeigen",
                "Höchstens 3 Termine je abgebendem Verein aufheben" })
                Find<CheckBox>(view, text).Checked = true;
            // These two picks are read back below through OverconfidenceRule as 90 and 70.
            ComboBeside(view, "Eigene Teams").SelectedIndex = 2;
            ComboBeside(view, "Deren Gegner").SelectedIndex = 4;
            // The weekly combo is found by one of its items. Index 2 is read back as WeeklyMode 2.
            All(view).OfType<ComboBox>().Single(c => c.Items.Contains("Für alle Vereine aufheben")).SelectedIndex = 2;

            // Each hooked call leads to a stub with its signature, the flag set and the game's
            // function kept for the jump on.
            var hooks = new[] { ("A2GQUZ01", 0x550000u, 0x550100u), ("A2GIVD01", 0x550200u, 0x550300u),
                ("A2GSPL01", 0x4C36EBu, 0x5C2490u), ("A2GSPR01", 0x4C497Bu, 0x5BA7A0u) };
            // Stub layout as checked: an 8-byte ASCII signature, a flag byte at +8, the kept
            // function address at +12, and code from +32, where the hooked call lands.
            foreach (var (signature, site, function) in hooks)
            {
                // The call target is the stub's code, so its header starts 32 bytes earlier.
                uint stub = CallTarget(memory, site) - 32;
                Assert.Equal(signature, System.Text.Encoding.ASCII.GetString(memory.ReadBytesAtAddress(stub, 8)));
                Assert.Equal(1, memory.ReadBytesAtAddress(stub + 8, 1)[0]);
                // +12 holds the function the site called before, which the stub jumps on to.
                Assert.Equal(function, BitConverter.ToUInt32(memory.ReadBytesAtAddress(stub + 12, 4), 0));
                // The stub ends its code with jmp [function].
                Assert.Contains("FF25" + BitConverter.ToString(BitConverter.GetBytes(stub + 12)).Replace("-", ""),
                    BitConverter.ToString(memory.ReadBytesAtAddress(stub + 32, 96)).Replace("-", ""));
            }
            // The speech list stub holds the human clubs (id, country) and sets the display byte.
            uint list = CallTarget(memory, 0x4C36EB) - 32;
            // Starting at +16, the stub holds pairs of club id and country byte. Club 1 of 16 is
            // Max's Teststadt United and club 1 of 14 is Erika's FC Musterstadt. The rest is zero.
            Assert.Equal(new byte[] { 1, 16, 1, 14, 0, 0, 0, 0 }, memory.ReadBytesAtAddress(list + 16, 8));
            // C6 05 stores an immediate byte at an absolute address, here 0x400000 plus
            // ShowEffectsOffset, with value 01.
            Assert.Contains("C605" + BitConverter.ToString(BitConverter.GetBytes(0x400000u + SpeechEffectsDisplay.ShowEffectsOffset)).Replace("-", "") + "01",
                BitConverter.ToString(memory.ReadBytesAtAddress(list + 32, 96)).Replace("-", ""));
            // ListFunctionOf reads the kept function back out of the stub's code.
            Assert.Equal(0x5C2490u, SpeechEffectsDisplay.ListFunctionOf(memory, list + 32));
            // The quiz stub copies the right answer into the marked one.
            Assert.Equal(new byte[] { 0xA0, 0x00, 0x10, 0xCB, 0x00, 0xA2, 0x01, 0x10, 0xCB, 0x00 },
                memory.ReadBytesAtAddress(CallTarget(memory, 0x550000) + 9, 10));
            // Each of these checks builds a fresh reader over memory, so it confirms the bytes,
            // not the view's state.
            Assert.True(new InterviewEffectsFix(memory).IsEnabled);
            Assert.True(new GoalLimitPatch(memory).IsEnabled);
            new OverconfidenceRule(memory).ReadRule(out byte own, out byte opponent);
            Assert.Equal(new byte[] { 90, 70 }, new[] { own, opponent });
            Assert.Equal(2, new AppointmentLocks(memory).WeeklyMode);
            Assert.True(new AppointmentLocks(memory).IsClubLimitLifted);

            // Switching off keeps the stub and clears its flag.
            Find<CheckBox>(view, "Quiz: richtige Antwort markieren").Checked = false;
            // The call still leads to the stub; only its flag byte returns to 0.
            Assert.Equal(0, memory.ReadBytesAtAddress(CallTarget(memory, 0x550000) - 32 + 8, 1)[0]);
            // Switched back on so that closing has it to revert.
            Find<CheckBox>(view, "Quiz: richtige Antwort markieren").Checked = true;

            // Closing the trainer closes the view, which reverts everything it switched on.
            trainer.Dispose();
            // After closing, every hook's call still leads to its stub, and every flag is 0.
            foreach (var (signature, site, function) in hooks)
                Assert.Equal(0, memory.ReadBytesAtAddress(CallTarget(memory, site) - 32 + 8, 1)[0]);
            Assert.False(new InterviewEffectsFix(memory).IsEnabled);
            Assert.False(new GoalLimitPatch(memory).IsEnabled);
            new OverconfidenceRule(memory).ReadRule(out own, out opponent);
            Assert.Equal(new byte[] { 0, 0 }, new[] { own, opponent });
            Assert.Equal(0, new AppointmentLocks(memory).WeeklyMode);
            Assert.False(new AppointmentLocks(memory).IsClubLimitLifted);
        }
    }

    [Fact]
    public void FailingSwitchesAreResetAndStubsAreFoundAgain()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("leagues")))
        using (Trainer trainer = Open(game, "spielmechanikenToolStripMenuItem"))
        {
            var view = trainer.MechanicsView;
            ProcessMemory memory = trainer.Memory;
            // Code that is not as expected: other entry bytes at the weekly check, a club limit
            // byte of neither value.
            memory.WriteBytesAtAddress(0x634720, new byte[] { 0x55 });
            // Both patch sites now hold bytes the trainer does not expect.
            memory.WriteBytesAtAddress(0x4CF0EA, new byte[] { 5 });
            ComboBox weekly = All(view).OfType<ComboBox>().Single(c => c.Items.Contains("Für alle Vereine aufheben"));
            weekly.SelectedIndex = 1;
            // The failed switch resets the combo box to index 0.
            Assert.Equal(0, weekly.SelectedIndex);
            CheckBox clubLimit = Find<CheckBox>(view, "Höchstens 3 Termine je abgebendem Verein aufheben");
            clubLimit.Checked = true;
            // The checkbox is cleared again because the patch was not applied.
            Assert.False(clubLimit.Checked);

            // A second display, like the one of a trainer started again, finds the stubs already
            // in place and allocates nothing more.
            var quiz = new QuizHelper(memory) { Enabled = true };
            // These four bytes must read the same after a second helper is enabled.
            byte[] arena = memory.ReadBytesAtAddress(0x70000008, 4);
            var again = new QuizHelper(memory) { Enabled = true };
            Assert.Equal(arena, memory.ReadBytesAtAddress(0x70000008, 4));
            // Disposing the second helper clears the shared stub's flag, even though the first
            // helper is still enabled.
            again.Dispose();
            Assert.Equal(0, memory.ReadBytesAtAddress(CallTarget(memory, 0x550000) - 32 + 8, 1)[0]);
            // Without a game nothing is switched on, and nothing is left to revert.
            memory.Detach();
            // Detached, SetEnabled returns false, with a list provider that returns null.
            Assert.False(new SpeechEffectsDisplay(memory, () => null).SetEnabled(true));
            // The first helper is disposed after detaching, when there is nothing left to revert.
            quiz.Dispose();
        }
    }

    [Fact]
    public void TheSpeechDisplayWithoutItsListCallChangesNoByte()
    {
        // The line giving the call bytes at 0x4C36EB is cut from the sample, so that site holds no
        // call.
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("leagues").Replace("0x4C36EB bytes E8 A0 ED 0F 00", "")))
        using (Trainer trainer = Open(game, "spielmechanikenToolStripMenuItem"))
        {
            ProcessMemory memory = trainer.Memory;
            // If any stub were allocated, these 16 bytes would no longer match.
            byte[] arena = memory.ReadBytesAtAddress(0x70000000, 16);
            CheckBox speech = Find<CheckBox>(trainer.MechanicsView, "Wirkung der Ansprachen anzeigen");
            speech.Checked = true;
            Assert.False(speech.Checked);
            Assert.Equal(arena, memory.ReadBytesAtAddress(0x70000000, 16));
            // The call site keeps its five zero bytes.
            Assert.Equal(new byte[5], memory.ReadBytesAtAddress(0x4C36EB, 5));
            // The other speech hook site keeps its original call target as well.
            Assert.Equal(0x5BA7A0u, CallTarget(memory, 0x4C497B));
        }
    }

    [Fact]
    public void AJobOfferIsRequestedForATrainerACountryAndAClub()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("leagues")))
        using (Trainer trainer = Open(game, "spielmechanikenToolStripMenuItem"))
        {
            var view = trainer.MechanicsView;
            ProcessMemory memory = trainer.Memory;
            // Max moves to SV Beispielhausen and Erika coaches FC Musterstadt: no German club is
            // offered until the game holds a third one.
            ComboBox trainers = ComboBeside(view, "Trainer"), clubs = ComboBeside(view, "Verein");
            // No German club is listed at first.
            Assert.Equal(0, clubs.Items.Count);
            // The name, ended by NUL, goes into the record at index 3 of the 1904-byte stride.
            memory.WriteBytesAtAddress(0x887CA8 + 3 * 1904, System.Text.Encoding.ASCII.GetBytes("Borussia Probe\0"));
            // The values 3 and 14 reappear below as club and country.
            memory.WriteBytesAtAddress(0x887CA8 + 3 * 1904 + 244, new byte[] { 3, 0, 0, 0, 14 });
            // Reloading makes the view read the new club.
            Click(Find<Button>(view, "Werte neuladen"));
            // Index 1 of the trainer list is Erika.
            trainers.SelectedIndex = 1;
            Assert.Equal("Erika Beispiel", trainers.Text);
            Assert.Equal("Borussia Probe", clubs.Text);
            Click(Find<Button>(view, "Beim nächsten Tagesabschluss anbieten"));
            // As with EnsureCanNegotiateOffers, a release clause is set for Erika before the
            // offer.
            Assert.Equal("Borussia Probe bietet beim nächsten Tagesabschluss einen Job an. Freigabeklausel wurde dafür gesetzt.",
                All(view).OfType<Label>().Single(l => l.Text.StartsWith("Borussia")).Text);
            // Mitspieler 1 (Erika), Deutschland, club 3, offer kind 3, with the flag set.
            uint stub = CallTarget(memory, 0x5E5FE9) - 32;
            // Five uints starting at stub + 8 hold the flag and the offer's parameters.
            Assert.Equal(new uint[] { 1, 1, 14, 3, 3 },
                Enumerable.Range(0, 5).Select(i => BitConverter.ToUInt32(memory.ReadBytesAtAddress(stub + 8 + (uint)i * 4, 4), 0)));
        }
    }
}
