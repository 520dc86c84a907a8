/*
 * Exercises the Trainer screen (CoachView) on its own. Open builds it on an attached ProcessMemory
 * with a ProcessController given null and shows it through the PlayerViewTests helpers, which also
 * find inputs by caption. Each test attaches a second ProcessMemory to the same game and writes
 * sample values. It then calls RefreshValues(AddressType.OWN, 0) so the view reads them, edits
 * controls, presses a button and checks the bytes written. Most addresses are a table base plus
 * Mitspieler index 2 times that table's entry size.
 */
extern alias ObmeLia;
using System;
using System.Linq;
using System.Windows.Forms;
using ObmeLia::AnstossTrainer.Shared;
using ObmeLia::ObmeLia.Controller;
using ObmeLia::ObmeLia.View;
using Xunit;
using static PlayerViewTests;
using AddressType = ObmeLia::ObmeLia.Model.PlayerEnums.AddressType;

/// <summary>The Trainer screen against the game stand-in holding stubs/a2-sample.txt.</summary>
public class CoachViewTests
{
    /// <summary>Max Mustermann is trainer 0 and Mitspieler 2: his slot, achievements and competencies.</summary>
    private const uint Slot = 0x859158;
    /// <summary>
    /// 1552 bytes per achievements entry: 0x7DB180 + 3104 = 0x7DBDA0.
    /// </summary>
    private const uint Achievements = 0x7DB180 + 2 * 1552;
    /// <summary>
    /// 352 bytes per competencies entry: 0x7ACAE2 + 704 = 0x7ACDA2.
    /// </summary>
    private const uint Competencies = 0x7ACAE2 + 2 * 352;

    /// <summary>
    /// The bets at +6772 and the salary target of the national request at +8440 both lie in this
    /// 8448-byte record per Mitspieler.
    /// </summary>
    private const uint Bets = 0x7A2730 + 2 * 8448 + 6772;
    /// <summary>
    /// 520 bytes per Mitspieler; the friendlies start 54 bytes in.
    /// </summary>
    private const uint Friendlies = 0x7D3AA8 + 2 * 520 + 54;

    private static CoachView Open(ProcessMemory memory) => Shown(new CoachView(memory, new ProcessController(null)));

    /// <summary>
    /// Finds the value label at x 180 that shares its top with the captioned label in the same
    /// parent. Single throws when the caption matches no row or several.
    /// </summary>
    private static string Text(Control view, string label) =>
        All(view).OfType<Label>().Single(l => l.Left == 180 && l.Parent.Controls.OfType<Label>().Any(t => t.Text == label && t.Top == l.Top && t != l)).Text;

    [Fact]
    public void TrainerPersonCareerCompetenciesStocksBetsAndFriendliesReadAndSave()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("players")))
        using (CoachView view = Open(GameControllerTests.Attach(game, out _, out _)))
        {
            // A second attachment to the same process, used to plant values before the refresh and
            // to read the saved bytes.
            ProcessMemory memory = GameControllerTests.Attach(game, out _, out _);
            memory.WriteBytesAtAddress(Achievements, BitConverter.GetBytes((short)3));
            // Competency entry 2*6+1 = 13 at 2 bytes each, so offset 26; the Motivation box shows
            // it.
            memory.WriteBytesAtAddress(Competencies + (2 * 6 + 1) * 2, BitConverter.GetBytes((ushort)7));
            // The byte at +0x1B selects Trainerstufe index 2.
            memory.WriteBytesAtAddress(Slot + 0x1B, new byte[] { 2 });
            // The vehicle perk of bit 2.
            memory.WriteBytesAtAddress(Slot + 0x2E, new byte[] { 4 });
            // 50 shares of FC Musterstadt at 120 in the first stock slot.
            memory.WriteBytesAtAddress(Slot + 0x100, new byte[] { 14, 1, 120, 0, 50, 0, 0, 0 });
            // A bet on SV Beispielhausen in Germany: stake, odds, champion.
            memory.WriteBytesAtAddress(Bets, BitConverter.GetBytes(1000));
            memory.WriteBytesAtAddress(Bets + 4, BitConverter.GetBytes((short)35));
            // The champion is a 16-bit club id at +24, after the stake at 0 and the odds at +4.
            memory.WriteBytesAtAddress(Bets + 24, BitConverter.GetBytes((ushort)2));
            // Friendlies against England at home and France; today is day 110, after the first.
            memory.WriteBytesAtAddress(Friendlies, new byte[] { 16, 0, 1, 0, 0, 0, 20, 0 });
            memory.WriteBytesAtAddress(0x86082C, new byte[] { 0xCE, 0x07, 110, 0 });

            // Values are read only here, after all planted writes.
            view.RefreshValues(AddressType.OWN, 0);
            Assert.Equal("Max", Input<TextBox>(view, "Vorname").Text);
            Assert.Equal("Mustermann", Input<TextBox>(view, "Nachname").Text);
            Assert.Equal("Teststadt United", Text(view, "Verein"));
            Assert.Equal("SV Beispielhausen", Text(view, "Verein nächste Saison"));
            Assert.Equal("1", Input<TextBox>(view, "Restlaufzeit (Jahre)").Text);
            Assert.Equal("3", Input<TextBox>(view, "Meister").Text);
            Assert.Equal(2, Input<ComboBox>(view, "Trainerstufe").SelectedIndex);
            Assert.Equal("7", Input<TextBox>(view, "Motivation").Text);
            Assert.Equal("Stufe 2", Input<ComboBox>(view, "Fahrzeug").Text);

            Assert.Equal("SV Beispielhausen", Input<ComboBox>(view, "Deutschland").Text);
            // Stake and odds are the boxes at top 30 in the champion's group.
            Assert.Equal(new[] { "1000", "35" }, Input<ComboBox>(view, "Deutschland").Parent.Controls.OfType<TextBox>().Where(t => t.Top == 30).Select(t => t.Text));
            ComboBox first = Input<ComboBox>(view, "Freundschaftsspiel 1"), second = Input<ComboBox>(view, "Freundschaftsspiel 2");
            Assert.Equal("England", first.Text);
            // The first friendly is disabled because it lies before today's day 110.
            Assert.False(first.Enabled);
            Assert.Equal("Frankreich", second.Text);

            // Stock rows have no captions, so the first row's club label and share box are found
            // by position.
            Label stockClub = All(view).OfType<TabPage>().Single(p => p.Text == "Aktien").Controls.OfType<Label>().Single(l => l.Left == 6 && l.Top == 33);
            Assert.Equal("FC Musterstadt", stockClub.Text);
            TextBox shares = stockClub.Parent.Controls.OfType<TextBox>().Single(t => t.Left == 250 && t.Top == 30);
            Assert.Equal("50", shares.Text);
            shares.Text = "70";

            Input<TextBox>(view, "Vorname").Text = "Moritz";
            ComboBox champion = Input<ComboBox>(view, "Deutschland");
            champion.SelectedItem = champion.Items.Cast<object>().First(c => c.ToString() == "FC Musterstadt");
            champion.Parent.Controls.OfType<TextBox>().First(t => t.Top == 30).Text = "2000";
            second.SelectedItem = second.Items.Cast<object>().First(c => c.ToString() == "Italien");
            // The second Heimspiel box belongs to the second friendly.
            All(view).OfType<CheckBox>().Where(c => c.Text == "Heimspiel").ElementAt(1).Checked = true;
            Input<TextBox>(view, "Alter").Text = "45";
            Input<TextBox>(view, "Gehalt").Text = "5000";
            Input<TextBox>(view, "Vertrauen des Vorstandes").Text = "80";
            Input<TextBox>(view, "Meister").Text = "4";
            Input<TextBox>(view, "Motivation").Text = "9";
            All(view).OfType<CheckBox>().Single(c => c.Text == "Ausstiegsklausel veröffentlicht").Checked = true;
            All(view).OfType<CheckBox>().Single(c => c.Text == "Ausstiegsklausel").Checked = true;
            // PerformClick works here because Open shows the view.
            ButtonOf(view, "Speichern").PerformClick();

            // The first name takes 10 bytes, padded with zeros.
            Assert.Equal("Moritz\0\0\0\0", System.Text.Encoding.ASCII.GetString(memory.ReadBytesAtAddress(Slot, 10)));
            Assert.Equal(45, memory.ReadBytesAtAddress(Slot + 0x1A, 1)[0]);
            Assert.Equal(5000, BitConverter.ToInt32(memory.ReadBytesAtAddress(Slot + 0x34, 4), 0));
            // Slot + 0x2C is 0x859184, the address the club screen also saves board trust to.
            Assert.Equal(80, BitConverter.ToInt16(memory.ReadBytesAtAddress(Slot + 0x2C, 2), 0));
            // Bit 0 the clause, bit 7 published.
            Assert.Equal(0x81, memory.ReadBytesAtAddress(Slot + 0x21, 1)[0]);
            Assert.Equal(4, BitConverter.ToInt16(memory.ReadBytesAtAddress(Achievements, 2), 0));
            Assert.Equal(9, BitConverter.ToUInt16(memory.ReadBytesAtAddress(Competencies + (2 * 6 + 1) * 2, 2), 0));
            // Only the share count, bytes 4 and 5, changes from 50 to 70.
            Assert.Equal(new byte[] { 14, 1, 120, 0, 70, 0, 0, 0 }, memory.ReadBytesAtAddress(Slot + 0x100, 8));
            Assert.Equal(2000, BitConverter.ToInt32(memory.ReadBytesAtAddress(Bets, 4), 0));
            // Choosing the other club writes its id 1 in place of 2.
            Assert.Equal(1, BitConverter.ToUInt16(memory.ReadBytesAtAddress(Bets + 24, 2), 0));
            // The played friendly stays, the next one is against Italy at home.
            Assert.Equal(new byte[] { 16, 0, 1, 0, 0, 0, 28, 0, 1, 0 }, memory.ReadBytesAtAddress(Friendlies, 10));
            // The next trainer's slot is untouched.
            Assert.Equal("Erika", memory.ReadStringAtAddress(0x857800, 10, System.Text.Encoding.ASCII));
            // The box keeps the saved name after the save.
            Assert.Equal("Moritz", Input<TextBox>(view, "Vorname").Text);
        }
    }

    [Fact]
    public void NationalPostIsRequestedThroughTheStubAndTheSquadShown()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("players")))
        using (CoachView view = Open(GameControllerTests.Attach(game, out _, out _)))
        {
            ProcessMemory memory = GameControllerTests.Attach(game, out _, out _);
            // Germany's national record (0x3DD1C0 + 14 * 1904): two players.
            uint record = 0x7DD1C0 + 14 * 1904;
            // The squad count is a 16-bit value at +222, and the player ids are 16-bit values from
            // +1392: 10 and 12.
            memory.WriteBytesAtAddress(record + 222, BitConverter.GetBytes((short)2));
            memory.WriteBytesAtAddress(record + 1392, new byte[] { 10, 0, 12, 0 });
            Label status = All(view).OfType<Label>().Single(l => l.Name == "NationalStatus");

            view.RefreshValues(AddressType.OWN, 0);
            Page(view, "Nationaltrainer");
            ComboBox country = Input<ComboBox>(view, "Land");
            country.SelectedItem = country.Items.Cast<object>().First(i => i.ToString() == "Deutschland");
            // Both squad members show up ticked once the country is chosen.
            Assert.Equal(new[] { "Hans Muster (TO, 8, 28 J.)", "Otto Probe (S, 5, 20 J.)" }, All(view).OfType<ListView>().Single().CheckedItems.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal("", status.Text);

            GroupBox request = All(view).OfType<GroupBox>().Single(b => b.Text == "Posten anfragen");
            Input<TextBox>(request, "Gehalt").Text = "3000";
            Input<TextBox>(request, "Prämie").Text = "500";
            ButtonOf(view, "Anfragen").PerformClick();
            Assert.StartsWith("Angefragt: Deutschland.", status.Text);
            // The offer call leads into the stub; Max (Mitspieler 2) has the second slot: flag,
            // country, salary, bonus and where the salary goes in his record.
            uint stub = (uint)(0x5E5FE4 + 5 + BitConverter.ToInt32(memory.ReadBytesAtAddress(0x5E5FE5, 4), 0)) - 128;
            Assert.Equal("A2GNAT01", System.Text.Encoding.ASCII.GetString(memory.ReadBytesAtAddress(stub, 8)));
            // Five 32-bit arguments from stub+0x28. 0x400000 + 3811120 is 0x7A2730, the same base
            // as the bets, so the last one points 8440 bytes into the Mitspieler-2 record.
            Assert.Equal(new uint[] { 1, 14, 3000, 500, 0x400000 + 3811120 + 2 * 8448 + 8440 },
                Enumerable.Range(0, 5).Select(i => BitConverter.ToUInt32(memory.ReadBytesAtAddress(stub + 0x10 + 24 + (uint)i * 4, 4), 0)));
            // A refresh keeps the request status.
            view.RefreshValues(AddressType.OWN, 0);
            Assert.StartsWith("Angefragt: Deutschland.", status.Text);
        }
    }

    [Fact]
    public void NationalSquadIsSavedUnlessTooLargeOrFetched()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("players")))
        using (CoachView view = Open(GameControllerTests.Attach(game, out _, out _)))
        {
            ProcessMemory memory = GameControllerTests.Attach(game, out _, out _);
            uint record = 0x7DD1C0 + 14 * 1904;
            memory.WriteBytesAtAddress(record + 222, BitConverter.GetBytes((short)2));
            memory.WriteBytesAtAddress(record + 1392, new byte[] { 10, 0, 12, 0 });
            // 16 more German players besides the sample's seven, so 23 can be ticked.
            for (uint id = 100; id < 116; id++)
            {
                // 200 bytes per player record: the first two bytes are set, and byte 37 becomes
                // 14, the country code used for Germany here.
                memory.WriteBytesAtAddress(Records + id * 200, new byte[] { 1, 0 });
                memory.WriteBytesAtAddress(Records + id * 200 + 37, new byte[] { 14 });
            }
            view.RefreshValues(AddressType.OWN, 0);
            Page(view, "Nationaltrainer");
            ComboBox country = Input<ComboBox>(view, "Land");
            country.SelectedItem = country.Items.Cast<object>().First(i => i.ToString() == "Deutschland");
            ListView list = All(view).OfType<ListView>().Single();
            Label status = All(view).OfType<Label>().Single(l => l.Name == "NationalStatus");
            Func<string, ListViewItem> row = name => list.Items.Cast<ListViewItem>().Single(i => i.Text.StartsWith(name + " ("));
            // 7 players from the sample plus 16 planted gives 23 rows.
            Assert.Equal(23, list.Items.Count);

            // Saved in position order: goalkeeper, then Tim Jung (2), then Karl Beispiel (4).
            row("Otto Probe").Checked = false;
            // The chained assignment ticks both rows.
            row("Karl Beispiel").Checked = row("Tim Jung").Checked = true;
            ButtonOf(view, "Kader speichern").PerformClick();
            Assert.Equal("Kader gespeichert.", status.Text);
            Assert.Equal(3, BitConverter.ToInt16(memory.ReadBytesAtAddress(record + 222, 2), 0));
            // Ids 10, 15 and 11 in position order, then a zero word where the former second id 12
            // stood; the count becomes 3.
            Assert.Equal(new byte[] { 10, 0, 15, 0, 11, 0, 0, 0 }, memory.ReadBytesAtAddress(record + 1392, 8));
            Assert.Equal(new[] { "Hans Muster", "Tim Jung", "Karl Beispiel" },
                list.CheckedItems.Cast<ListViewItem>().Select(i => i.Text.Substring(0, i.Text.IndexOf(" ("))));

            // 23 ticked are refused, and the list shows the squad as it is.
            foreach (ListViewItem item in list.Items)
                item.Checked = true;
            ButtonOf(view, "Kader speichern").PerformClick();
            // The limit is 22, so with 23 ticked nothing is written.
            Assert.Equal("Höchstens 22 Spieler im Kader.", status.Text);
            // The ticks fall back to the 3 saved players.
            Assert.Equal(3, list.CheckedItems.Count);

            // A working copy of Germany's national team (club id 200) in cache slot 2.
            memory.WriteBytesAtAddress(0x800720, new byte[] { 1, 14, 200 });
            memory.WriteBytesAtAddress(0x800728, BitConverter.GetBytes(0x10008000));
            row("Tim Jung").Checked = false;
            ButtonOf(view, "Kader speichern").PerformClick();
            // While the game holds the team loaded, the save is refused even though the squad size
            // is allowed.
            Assert.StartsWith("Das Spiel hat die Nationalmannschaft gerade geladen", status.Text);
            // Count 3 and ids 10, 15 and 11 remain, though id 15 was unticked.
            Assert.Equal(new byte[] { 3, 0, 10, 0, 15, 0, 11, 0 },
                memory.ReadBytesAtAddress(record + 222, 2).Concat(memory.ReadBytesAtAddress(record + 1392, 6)));
        }
    }
}
