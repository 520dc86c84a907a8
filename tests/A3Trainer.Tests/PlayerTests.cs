/*
 * Drives the player page against a running game. It covers the own squad's tabs and a save that
 * goes to both the record and the cache working copy, the club pickers, the whole-team values with
 * freezing, and transfer requests through a stub behind the day-end call. Record offsets follow
 * the 852-byte record, and compact offsets follow the working copy at Compact0.
 */
extern alias A3Trainer;
using System.Linq;
using System.Windows.Forms;
using A3Trainer::A3_Trainer.Controller;
using A3Trainer::A3_Trainer.View;
using Xunit;
using static Trainer;

public class PlayerTests
{
    /// <summary>
    /// Record0 and Record1 are the first two 852-byte records; Compact0 is player 0's working copy,
    /// and this test uses its +2 strength, +0x16 condition and +0x20 flag offsets.
    /// </summary>
    const uint Record0 = 0xC02550, Record1 = Record0 + 852, Compact0 = 0x1D03008;

    static string[] Names(PlayerView view)
    {
        // Column 1 holds the name as "Last, First".
        return Get<ListView>(view, "list").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();
    }

    [Fact]
    public void OwnSquadShowsEveryTabAndSavesToRecordAndCacheCopy()
    {
        using (var t = new Trainer())
        {
            PlayerView view = t.View<PlayerView>("playerView");
            // Player 0 is in the cache: its working copy wins over the record (strength 185, not 180).
            Assert.Equal("Meier", Get<TextBox>(view, "lastNameValue").Text);
            Assert.Equal(185, (int)Get<NumericUpDown>(view, "strength").Value);
            Assert.Equal("Deutschland", Get<ComboBox>(view, "nationality").Text);
            Assert.True(Get<RadioButton[]>(view, "skinRadios")[1].Checked);
            Assert.True(Get<RadioButton[]>(view, "hairColorRadios")[2].Checked);
            Assert.StartsWith("Torwart", Get<RadioButton[]>(view, "positionRadios").Single(r => r.Checked).Text);
            Assert.True(Get<CheckBox[]>(view, "keeperPlus")[0].Checked);
            Assert.Equal(84, (int)Get<NumericUpDown>(view, "condition").Value);
            Assert.Equal(12, (int)Get<NumericUpDown[]>(view, "seasonStats")[0].Value);
            Assert.Equal(1000, (int)Get<NumericUpDown>(view, "salary").Value);
            Assert.Equal(1, Get<ComboBox>(view, "relationship").SelectedIndex);
            Assert.Equal("Eva", Get<ComboBox>(view, "partner").Text);
            Assert.Equal(7, Get<ComboBox>(view, "hobby").SelectedIndex);

            Get<NumericUpDown>(view, "strength").Value = 199;
            Get<TextBox>(view, "lastNameValue").Text = "Neumann";
            Get<NumericUpDown[]>(view, "seasonStats")[1].Value = 7;
            Get<CheckBox>(view, "nationalPlayer").Checked = true;
            Click(view, "Speichern");
            Assert.Equal("Gespeichert", Get<Label>(view, "status").Text);
            // Strength goes to the record byte at 0x21C and to the working copy byte at 2, since
            // player 0 is cached.
            Assert.Equal(199, t.Read(Record0 + 0x21C, 1)[0]);
            Assert.Equal(199, t.Read(Compact0 + 2, 1)[0]);
            // The second season statistic is the record's word at 0x2A2.
            Assert.Equal(7, t.Word(Record0 + 0x2A2));
            // National player sets 0x80 in the record's flags at 0x1B0 and in the copy's at 0x20.
            Assert.Equal(0x80, t.Dword(Record0 + 0x1B0));
            Assert.Equal(0x80, t.Dword(Compact0 + 0x20));
            // The new name goes to the end of the name pool: index 34, count 35 in both words.
            Assert.Equal(34, t.Word(Record0 + 0x1C0));
            // Both count words, at 0xBDE188 and 0xBDE190, move from 34 to 35.
            Assert.Equal(35, t.Word(0xBDE188));
            Assert.Equal(35, t.Word(0xBDE190));
            // 0x19D3B68 is a table of 4-byte string pointers; entry 34 points to the new name.
            Assert.Equal("Neumann", t.Text((uint)t.Dword(0x19D3B68 + 34 * 4), 16));
            // The list row is refreshed with the new name after the save.
            Assert.Equal("Neumann, Hans", Names(view)[0]);

            // Neu laden reads what the game changed meanwhile.
            t.Write(Record1 + 0x21C, 99);
            Click(view, "Neu laden");
            // Row 1's column 2 shows strength, read again from record 1.
            Assert.Equal("99", Get<ListView>(view, "list").Items[1].SubItems[2].Text);
        }
    }

    [Fact]
    public void OpponentAmateursAndOtherClubThroughThePicker()
    {
        using (var t = new Trainer())
        {
            PlayerView view = t.View<PlayerView>("playerView");
            t.Menu("Spieler", "Nächster Gegner");
            // The next opponent's squad replaces the list, and the title names that club.
            Assert.EndsWith("Nächster Gegner: TuS Suedstadt", t.Window.Text);
            Assert.Equal(new[] { "Klein, Paul", "Vogt, Jan", "Kurz, Uwe" }, Names(view));
            t.Menu("Spieler", "Amateure");
            Assert.EndsWith("Amateure: SV Nordheim Am.", t.Window.Text);
            // The amateur team belongs to the own club and is named with "Am.".
            Assert.Equal(new[] { "Hart, Tom", "Roth, Max" }, Names(view));
            t.Menu("Spieler", "Anderer Verein");
            Assert.EndsWith("Verein: SV Nordheim", t.Window.Text);
            ComboBox countries = Get<ComboBox>(view, "countryBox");
            // Picking a country in the club picker shows a club of that country and its squad;
            // DoEvents lets the change reach the title and the list.
            countries.SelectedIndex = countries.Items.Cast<object>().ToList().FindIndex(c => c.ToString() == "England");
            Application.DoEvents();
            Assert.EndsWith("Verein: Riverside FC", t.Window.Text);
            Assert.Equal(new[] { "Smith, Bob" }, Names(view));
        }
    }

    [Fact]
    public void WholeTeamSetsForAllAndFreezesUntilTheClubChanges()
    {
        using (var t = new Trainer())
        {
            PlayerView view = t.View<PlayerView>("playerView");
            Get<NumericUpDown>(view, "teamCondition").Value = 95;
            Get<NumericUpDown>(view, "teamFreshness").Value = 90;
            // Condition 95 is stored as 9500 in both the record and the working copy; the status
            // counts four players changed.
            Click(view, "Für alle setzen");
            Assert.Equal("4 Spieler geändert", Get<Label>(view, "status").Text);
            Assert.Equal(9500, t.Word(Record1 + 0x1CE));
            Assert.Equal(9500, t.Word(Compact0 + 0x16));

            Get<CheckBox>(view, "freezeCondition").Checked = true;
            // With freezing on, a zeroed condition is written back to 9500 within the wait.
            t.Write(Record1 + 0x1CE, 0, 0);
            Assert.True(t.WaitFor(() => t.Word(Record1 + 0x1CE) == 9500));
            // Changing the club clears freezing, and 1.3 s later the zeroed word is still 0.
            t.Menu("Spieler", "Nächster Gegner");
            Assert.False(Get<CheckBox>(view, "freezeCondition").Checked);
            t.Write(Record1 + 0x1CE, 0, 0);
            t.WaitFor(() => false, 1300);
            Assert.Equal(0, t.Word(Record1 + 0x1CE));

            // The game going away ends freezing too.
            t.Menu("Spieler", "Eigener Kader");
            Get<CheckBox>(view, "freezeFreshness").Checked = true;
            t.Game.Stop();
            Assert.True(t.WaitFor(() => t.Waiting.Parent != null));
            Assert.False(Get<CheckBox>(view, "freezeFreshness").Checked);

        }
    }

    [Fact]
    public void TransferRequestWritesTheStubRedirectsTheCallAndReportsTheOutcome()
    {
        using (var t = new Trainer())
        {
            PlayerView view = t.View<PlayerView>("playerView");
            // Club 0 is the player's own club, so the request is refused before anything is
            // written.
            Get<ComboBox>(view, "transferClub").SelectedIndex = 0;
            Click(view, "Wechsel anfordern");
            Assert.Equal("Der Spieler spielt schon bei diesem Verein.", Get<Label>(view, "transferStatus").Text);
            Get<ComboBox>(view, "transferClub").SelectedIndex = 1;
            Get<NumericUpDown>(view, "transferFee").Value = 500;
            // Foreign code at the call site: nothing is installed.
            byte[] original = t.Read(A3Addresses.DayEndCallSite, 5);
            t.Write(A3Addresses.DayEndCallSite, 0x90, 0x90, 0x90, 0x90, 0x90);
            Click(view, "Wechsel anfordern");
            Assert.StartsWith("Wechsel nicht möglich", Get<Label>(view, "transferStatus").Text);
            Assert.Equal(new byte[] { 0x90, 0x90, 0x90, 0x90, 0x90 }, t.Read(A3Addresses.DayEndCallSite, 5));
            t.Write(A3Addresses.DayEndCallSite, original);
            // Restoring the original call lets the same request install the stub.
            Click(view, "Wechsel anfordern");
            Assert.StartsWith("Wechsel zu TuS Suedstadt angefordert", Get<Label>(view, "transferStatus").Text);

            byte[] call = t.Read(A3Addresses.DayEndCallSite, 5);
            // 0xE8 is the x86 CALL rel32 opcode, now pointing into the stub.
            Assert.Equal(0xE8, call[0]);
            uint stub = (uint)(A3Addresses.DayEndCallSite + 5 + System.BitConverter.ToInt32(call, 1)) - TransferInjector.CodeOffset;
            // Signature and code as built; the request fields between them are checked below.
            byte[] built = TransferInjector.BuildStub(stub), written = t.Read(stub, TransferInjector.StubSize);
            Assert.Equal(built.Take(8).Concat(built.Skip(TransferInjector.CodeOffset)), written.Take(8).Concat(written.Skip(TransferInjector.CodeOffset)));
            // Flag, outcome, then player 0 from 1/0 to 1/1 for 500,000 DM, immediately.
            Assert.Equal(new[] { 1, 0, 0, 1, 0, 1, 1, 500000, 1 }, Enumerable.Range(0, 9).Select(i => t.Dword(stub + 8 + (uint)i * 4)));
            Click(view, "Neu laden");
            // While the flag is still set, reloading reports the request as pending.
            Assert.Equal("Wechsel angefordert, er geschieht beim nächsten Tagesabschluss.", Get<Label>(view, "transferStatus").Text);
            // A second request goes to the same stub.
            Get<NumericUpDown>(view, "transferFee").Value = 600;
            Click(view, "Wechsel anfordern");
            Assert.Equal(call, t.Read(A3Addresses.DayEndCallSite, 5));
            // The fee is the eighth dword, stub + 8 + 7 × 4 = stub + 36, now 600000.
            Assert.Equal(600000, t.Dword(stub + 36));

            // The day end as the game would run it: the outcome is stored and the flag cleared.
            t.Write(stub + 12, 1, 0, 0, 0);
            // Outcome 1 is set before the flag is cleared, as the day end would do it.
            t.Write(stub + 8, 0, 0, 0, 0);
            Click(view, "Neu laden");
            Assert.Equal("Der letzte angeforderte Wechsel wurde ausgeführt.", Get<Label>(view, "transferStatus").Text);
            // Reporting the executed transfer resets the outcome dword to 0.
            Assert.Equal(0, t.Dword(stub + 12));
        }
    }
}
