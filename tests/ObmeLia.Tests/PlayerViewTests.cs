extern alias ObmeLia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ObmeLia::AnstossTrainer.Shared;
using ObmeLia::ObmeLia.Controller;
using ObmeLia::ObmeLia.View;
using Xunit;
using AddressType = ObmeLia::ObmeLia.Model.PlayerEnums.AddressType;

/// <summary>The Spieler screen against the game stand-in holding stubs/a2-sample.txt.</summary>
public class PlayerViewTests
{
    internal const uint Records = 0x916678;

    /// <summary>All controls below root, depth first.</summary>
    internal static IEnumerable<Control> All(Control root)
    {
        foreach (Control control in root.Controls)
        {
            yield return control;
            foreach (Control inner in All(control))
                yield return inner;
        }
    }

    /// <summary>The input beside a label (same parent, label 3 px lower), or below a list's label.</summary>
    internal static T Input<T>(Control view, string label) where T : Control
    {
        Label text = All(view).OfType<Label>().First(l => l.Text == label);
        return text.Parent.Controls.OfType<T>().First(c => c.Top == text.Top - 3 || c.Top == text.Top + 16 && c.Left == text.Left);
    }

    /// <summary>Brings a tab page to the front, as a click on its tab does.</summary>
    internal static void Page(Control view, string text)
    {
        TabPage page = All(view).OfType<TabPage>().Single(p => p.Text == text);
        ((TabControl)page.Parent).SelectedTab = page;
    }

    internal static Button ButtonOf(Control view, string text) => All(view).OfType<Button>().First(b => b.Text == text);

    internal static string[] Rows(ListView list) =>
        list.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray())).ToArray();

    /// <summary>The view with its window handles, so selections raise their events as on screen.</summary>
    internal static T Shown<T>(T view) where T : Control
    {
        var form = new Form { ShowInTaskbar = false };
        form.Controls.Add(view);
        form.Show();
        view.Disposed += (s, e) => form.Dispose();
        return view;
    }

    internal static PlayerView Open(ProcessMemory memory) => Shown(new PlayerView(memory, new ProcessController(null)));

    private static void Select(ListView list, string name)
    {
        list.Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true;
    }

    [Fact]
    public void ListsShowOwnSquadOpponentAndYouthAndSaveWritesRecordAndCacheCopy()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("players")))
        using (PlayerView view = Open(GameControllerTests.Attach(game, out _, out _)))
        {
            ProcessMemory memory = GameControllerTests.Attach(game, out _, out _);
            ListView list = All(view).OfType<ListView>().Single();
            Label status = All(view).OfType<Label>().Single(l => l.Name == "Status");

            view.RefreshPlayerListView(AddressType.OWN);
            Assert.Equal(new[] { "Hans Muster|TO|8|28", "Karl Beispiel|LV|6|23", "Otto Probe|S|5|20", "Jan Muster|DM|3|19" }, Rows(list));
            // The amateur is painted, the contract players are not.
            Assert.Equal(new[] { false, false, false, true }, list.Items.Cast<ListViewItem>().Select(i => i.BackColor == PlayerView.AmateurBackColor));
            view.RefreshPlayerListView(AddressType.OPPONENT);
            Assert.Equal(new[] { "Jan Gegner|S|7|26" }, Rows(list));
            view.RefreshPlayerListView(AddressType.TRAINEE);
            Assert.Equal(new[] { "Tim Jung|MD|2|17", "Ole Klein|S|1|15" }, Rows(list));

            // Anderer Verein: a pick in the club combos (a country picks its first club) shows that
            // club and tells the trainer; in the youth list it shows the club's youth.
            var chosen = new List<string>();
            view.ClubChosen += (club, type) => chosen.Add(club.Name + " " + type);
            view.ShowClub(view.ChosenClub, AddressType.CLUB);
            Assert.Empty(Rows(list));
            ComboBox[] combos = view.Controls.OfType<ComboBox>().OrderBy(c => c.Left).ToArray();
            combos[0].SelectedItem = combos[0].Items.Cast<object>().First(i => i.ToString() == "Deutschland");
            combos[1].SelectedItem = combos[1].Items.Cast<ClubSquads.Entry>().Single(c => c.Name == "SV Beispielhausen");
            Assert.Equal(new[] { "Jan Gegner|S|7|26" }, Rows(list));
            view.RefreshPlayerListView(AddressType.TRAINEE);
            combos[1].SelectedItem = combos[1].Items.Cast<ClubSquads.Entry>().Single(c => c.Name == "SV Beispielhausen");
            Assert.Empty(Rows(list));
            Assert.Equal(new[] { "FC Musterstadt CLUB", "SV Beispielhausen CLUB", "SV Beispielhausen TRAINEE" }, chosen);
            Assert.Equal("SV Beispielhausen", view.ChosenClub.Name);

            // Without a club in the cache that no human manages there is no next opponent.
            memory.WriteBytesAtAddress(0x10008000 + 134, new byte[] { 1 });
            view.RefreshPlayerListView(AddressType.OPPONENT);
            Assert.Empty(Rows(list));
            Assert.Equal("Kein nächster Gegner geladen.", status.Text);

            view.RefreshPlayerListView(AddressType.OWN);
            Select(list, "Karl Beispiel");
            Assert.Equal("Karl", Input<TextBox>(view, "Vorname").Text);
            Assert.Equal("11", All(view).OfType<Label>().First(l => l.Left == 125 && l.Top == 9).Text);
            Assert.Equal("30", Input<TextBox>(view, "Gehalt").Text);
            Assert.Equal("1", Input<TextBox>(view, "Vertrag (Jahre)").Text);
            Input<TextBox>(view, "Stärke").Text = "9";
            Input<TextBox>(view, "Gehalt").Text = "45";
            Input<TextBox>(view, "Vertrag (Jahre)").Text = "3";
            Assert.DoesNotContain("Vacant", Input<ComboBox>(view, "Nationalität").Items.Cast<object>().Select(i => i.ToString()));
            Input<ComboBox>(view, "Nationalität").SelectedItem = Input<ComboBox>(view, "Nationalität").Items.Cast<object>().First(i => i.ToString() == "Österreich");
            // Bits two skills share show both names; bit 0x40 is Torinstinkt.
            CheckedListBox skills = Input<CheckedListBox>(view, "Fähigkeiten");
            Assert.Equal("Elfmetertoeter / Kopfball", skills.Items[0].ToString());
            skills.SetItemChecked(6, true);
            ButtonOf(view, "Speichern").PerformClick();

            uint record = Records + 11 * 200;
            Assert.Equal(0x40, BitConverter.ToUInt16(memory.ReadBytesAtAddress(record + 14, 2), 0));
            Assert.Equal(9, memory.ReadBytesAtAddress(record + 10, 1)[0]);
            Assert.Equal(45, BitConverter.ToUInt16(memory.ReadBytesAtAddress(record + 132, 2), 0));
            Assert.Equal(2001, BitConverter.ToUInt16(memory.ReadBytesAtAddress(record + 144, 2), 0));
            Assert.Equal(47, memory.ReadBytesAtAddress(record + 37, 1)[0]);
            // No joining year gives 1998 years in the club, shown capped at 255 but not written back.
            Assert.Equal(new byte[2], memory.ReadBytesAtAddress(record + 146, 2));
            // Karl's cache copy (slot 1, copy at +4) gets the same fields, 4 bytes earlier.
            uint copy = 0x7AFD08 + 376 + 4;
            Assert.Equal(9, memory.ReadBytesAtAddress(copy + 10 - 4, 1)[0]);
            Assert.Equal(45, BitConverter.ToUInt16(memory.ReadBytesAtAddress(copy + 132 - 4, 2), 0));
            // Unchanged fields are not written to the copy.
            Assert.Equal(0, memory.ReadBytesAtAddress(copy + 30 - 4, 1)[0]);
            Assert.Equal("Gespeichert.", status.Text);
            Assert.Equal("Karl Beispiel|LV|9|23", Rows(list)[1]);
        }
    }

    private static string Name(ProcessMemory memory, ushort? index) => new NamePoolResolver(memory).ReadName(index.Value, Encoding.GetEncoding("iso-8859-1"));

    [Fact]
    public void RenameInjuryYouthGroupAndTransferList()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("players")))
        using (PlayerView view = Open(GameControllerTests.Attach(game, out _, out _)))
        {
            ProcessMemory memory = GameControllerTests.Attach(game, out _, out _);
            ListView list = All(view).OfType<ListView>().Single();
            Label status = All(view).OfType<Label>().Single(l => l.Name == "Status");
            Label transferStatus = All(view).OfType<Label>().Single(l => l.Name == "TransferStatus");
            var pool = new NamePoolResolver(memory);
            uint karl = Records + 11 * 200;

            // A name the pool holds is reused, a new one is added at its end.
            view.RefreshPlayerListView(AddressType.OWN);
            Select(list, "Karl Beispiel");
            Input<TextBox>(view, "Vorname").Text = "Otto";
            Input<TextBox>(view, "Nachname").Text = " Neumann";
            // 20 days from day 100 end on the calendar's day 120; the injury starts at the counter.
            Input<TextBox>(view, "Verletzt (Tage)").Text = "20";
            ButtonOf(view, "Speichern").PerformClick();
            Assert.Equal((ushort)4, pool.ReadFirstnameIndex(11));
            Assert.Equal((ushort)12, pool.ReadLastnameIndex(11));
            Assert.Equal("Neumann", Name(memory, 12));
            Assert.Equal(new short[] { 1000, 1998, 120 }, new uint[] { 42, 44, 46 }.Select(o => BitConverter.ToInt16(memory.ReadBytesAtAddress(karl + o, 2), 0)));
            Assert.Equal("Otto Neumann|LV|6|23", Rows(list)[1]);
            Assert.Equal("20", Input<TextBox>(view, "Verletzt (Tage)").Text);
            // The calendar has no day 130; healing clears start, end and the cleared flag.
            Input<TextBox>(view, "Verletzt (Tage)").Text = "30";
            ButtonOf(view, "Speichern").PerformClick();
            Assert.Equal("So viele Verletzungstage reicht der Kalender des Spiels nicht.", status.Text);
            memory.WriteBytesAtAddress(karl + 173, new byte[] { 1 });
            Input<TextBox>(view, "Verletzt (Tage)").Text = "0";
            ButtonOf(view, "Speichern").PerformClick();
            Assert.Equal(new byte[7], memory.ReadBytesAtAddress(karl + 42, 6).Concat(memory.ReadBytesAtAddress(karl + 173, 1)));

            // Younger by two years, Tim moves from the A- to the end of the B-Jugend.
            view.RefreshPlayerListView(AddressType.TRAINEE);
            Select(list, "Tim Jung");
            Input<TextBox>(view, "Alter").Text = "15";
            ButtonOf(view, "Speichern").PerformClick();
            Assert.Equal("Gespeichert, von der A-Jugend in die B-Jugend gesetzt.", status.Text);
            Assert.Equal(new byte[] { 0, 2, 0 }, memory.ReadBytesAtAddress(0x876FB1, 3));
            Assert.Equal(new ushort[] { 16, 15 }, new uint[] { 12, 14 }.Select(o => BitConverter.ToUInt16(memory.ReadBytesAtAddress(0x876FB0 + o, 2), 0)));
            Assert.Equal(new[] { "Ole Klein|S|1|15", "Tim Jung|MD|2|15" }, Rows(list));

            // Otto goes on the transfer list once, and off again.
            view.RefreshPlayerListView(AddressType.OWN);
            Select(list, "Otto Probe");
            Page(view, "Wechsel");
            ButtonOf(view, "Daraufsetzen").PerformClick();
            Assert.Equal("Auf die Transferliste gesetzt.", transferStatus.Text);
            Assert.Equal(1, BitConverter.ToInt16(memory.ReadBytesAtAddress(0xCA2280, 2), 0));
            Assert.Equal(new byte[] { 12, 0, 14, 0, 1, 0, 10, 5 }, memory.ReadBytesAtAddress(0xCA2288, 8));
            ButtonOf(view, "Daraufsetzen").PerformClick();
            Assert.StartsWith("Nicht gesetzt", transferStatus.Text);
            ButtonOf(view, "Herunternehmen").PerformClick();
            Assert.Equal("Von der Transferliste genommen.", transferStatus.Text);
            Assert.Equal(0, BitConverter.ToInt16(memory.ReadBytesAtAddress(0xCA2280, 2), 0));
            ButtonOf(view, "Herunternehmen").PerformClick();
            Assert.Equal("Er steht nicht auf der Transferliste.", transferStatus.Text);
        }
    }

    [Fact]
    public void TransferIsRequestedThroughTheStubAndItsOutcomeShown()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("players")))
        using (PlayerView view = Open(GameControllerTests.Attach(game, out _, out _)))
        {
            ProcessMemory memory = GameControllerTests.Attach(game, out _, out _);
            ListView list = All(view).OfType<ListView>().Single();
            Label transferStatus = All(view).OfType<Label>().Single(l => l.Name == "TransferStatus");
            GroupBox move = All(view).OfType<GroupBox>().Single(b => b.Text.StartsWith("Wechsel"));
            view.RefreshPlayerListView(AddressType.OWN);
            Select(list, "Karl Beispiel");
            Page(view, "Wechsel");

            void Choose(string label, string item)
            {
                ComboBox combo = Input<ComboBox>(move, label);
                combo.SelectedItem = combo.Items.Cast<object>().First(i => i.ToString() == item);
            }
            Choose("Land", "Deutschland");
            Choose("Verein", "FC Musterstadt");
            ButtonOf(view, "Wechsel anfordern").PerformClick();
            Assert.Equal("Der Spieler spielt schon dort.", transferStatus.Text);

            Choose("Land", "England");
            Choose("Verein", "Teststadt United");
            Choose("Art", "Leihe");
            Input<TextBox>(move, "Ablöse").Text = "250";
            ButtonOf(view, "Wechsel anfordern").PerformClick();
            Assert.StartsWith("Angefordert", transferStatus.Text);

            // Both market calls and the deadline call lead into one stub holding the request.
            uint Target(uint site) => (uint)(site + 5 + BitConverter.ToInt32(memory.ReadBytesAtAddress(site + 1, 4), 0));
            uint stub = Target(0x58F8E4) - 112;
            Assert.Equal(stub, Target(0x590002) - 112);
            Assert.Equal(stub, Target(0x5FB487) - 80);
            Assert.Equal("A2GXFR01", Encoding.ASCII.GetString(memory.ReadBytesAtAddress(stub, 8)));
            // Flag, outcome, then player, old and new club, kind (loan), fee times the money factor
            // (100 while the game's is unset), buy price and immediate.
            Assert.Equal(new uint[] { 1, 0, 11, 14, 1, 16, 1, 1, 25000, 0, 0 },
                Enumerable.Range(0, 11).Select(i => BitConverter.ToUInt32(memory.ReadBytesAtAddress(stub + 8 + (uint)i * 4, 4), 0)));

            // The market hook clears the flag only after it writes Done, its last outcome, so the
            // view never takes an interim outcome as the result.
            byte[] code = memory.ReadBytesAtAddress(stub + 112, 400);
            int At(byte op, uint address, params byte[] value)
            {
                byte[] pattern = new byte[] { op, 0x05 }.Concat(BitConverter.GetBytes(address)).Concat(value).ToArray();
                return Enumerable.Range(0, code.Length - pattern.Length).First(i => code.Skip(i).Take(pattern.Length).SequenceEqual(pattern));
            }
            Assert.True(At(0xC6, stub + 8, 0) > At(0xC7, stub + 12, 1, 0, 0, 0));

            // The game's market processing takes the request and writes its outcome.
            memory.WriteBytesAtAddress(stub + 8, BitConverter.GetBytes(0u));
            memory.WriteBytesAtAddress(stub + 12, BitConverter.GetBytes(3u));
            ButtonOf(view, "Werte neuladen").PerformClick();
            Assert.Equal("Nicht ausgeführt: Der Kader des neuen Vereins ist voll.", transferStatus.Text);
            Assert.Equal(0u, BitConverter.ToUInt32(memory.ReadBytesAtAddress(stub + 12, 4), 0));
        }
    }
}
