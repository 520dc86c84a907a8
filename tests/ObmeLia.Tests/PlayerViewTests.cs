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
        using (var game = new GameStandIn("anstoss2", GameControllerTests.Sample))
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

            view.RefreshPlayerListView(AddressType.OWN);
            Select(list, "Karl Beispiel");
            Assert.Equal("Karl", Input<TextBox>(view, "Vorname").Text);
            Assert.Equal("11", All(view).OfType<Label>().First(l => l.Left == 110 && l.Top == 9).Text);
            Assert.Equal("30", Input<TextBox>(view, "Gehalt").Text);
            Assert.Equal("1", Input<TextBox>(view, "Vertrag (Jahre)").Text);
            Input<TextBox>(view, "Stärke").Text = "9";
            Input<TextBox>(view, "Gehalt").Text = "45";
            Input<TextBox>(view, "Vertrag (Jahre)").Text = "3";
            Input<ComboBox>(view, "Nationalität").SelectedItem = Input<ComboBox>(view, "Nationalität").Items.Cast<object>().First(i => i.ToString() == "Österreich");
            ButtonOf(view, "Speichern").PerformClick();

            uint record = Records + 11 * 200;
            Assert.Equal(9, memory.ReadBytesAtAddress(record + 10, 1)[0]);
            Assert.Equal(45, BitConverter.ToUInt16(memory.ReadBytesAtAddress(record + 132, 2), 0));
            Assert.Equal(2001, BitConverter.ToUInt16(memory.ReadBytesAtAddress(record + 144, 2), 0));
            Assert.Equal(47, memory.ReadBytesAtAddress(record + 37, 1)[0]);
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
}
