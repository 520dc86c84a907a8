/*
 * Drives the manager pages of a running trainer window. It reads manager 1, saves edits through
 * the manager, person, career and stocks views, and checks the bytes in the game's memory. Then it
 * opens the Trainer menu, switches to manager 2 and saves again, so the same views now write to
 * the second pool record.
 */
extern alias A3Trainer;
using System.Linq;
using System.Windows.Forms;
using A3Trainer::A3_Trainer.View;
using Xunit;
using static Trainer;

public class ManagerTests
{
    // Manager 1 lives in the live area, manager 2 in the data pool (A3Addresses.ManagerDataMap).
    const uint Live = 0x1B995E8, Pool = 0xA62578, Pool2 = Pool + 8536;

    [Fact]
    public void ManagerPagesReadAndSaveAndTheMenuSwitchesManagers()
    {
        using (var t = new Trainer())
        {
            t.Menu("Trainer", "Manager");
            Assert.EndsWith("Manager (Spieler 1)", t.Window.Text);
            ManagerView manager = t.View<ManagerView>("managerView");
            Assert.Equal("Lars", Get<TextBox>(manager, "firstName").Text);
            Assert.Equal(90000, (int)Get<NumericUpDown>(manager, "salary").Value);
            Assert.Equal("Unbeliebt (40)", Get<Label[]>(manager, "popularityText")[2].Text);
            Get<TextBox>(manager, "lastName").Text = "Steiner";
            Get<NumericUpDown>(manager, "salary").Value = 95000;
            Get<CheckBox>(manager, "exitClause").Checked = true;
            Click(manager, "Speichern");
            Assert.Equal("Gespeichert", Get<Label>(manager, "status").Text);
            // Live area and pool copy; the matching coach record gets the new name (index 34).
            Assert.Equal("Steiner", t.Text(Live + 0xA, 16));
            Assert.Equal("Steiner", t.Text(Pool + 0xA, 16));
            // Coach records are 84 bytes apart; record 5's word at offset 2 holds the name index.
            Assert.Equal(34, t.Word(0xBE3940 + 5 * 84 + 2));
            Assert.Equal(95000, t.Dword(Live + 0x50));
            Assert.Equal(95000, t.Dword(Pool + 0x100));
            // The exit clause is stored as one byte, 1 when checked.
            Assert.Equal(new byte[] { 1 }, t.Read(Live + 0x6C, 1));

            PersonView person = t.View<PersonView>("personView");
            Get<NumericUpDown>(person, "birthYear").Value = 1958;
            Click(person, "Speichern");
            // The birth year is checked only in the pool record, as a word at offset 80.
            Assert.Equal(1958, t.Word(Pool + 78 + 2));
            CareerView career = t.View<CareerView>("careerView");
            Assert.Equal(2, (int)Get<NumericUpDown[]>(career, "titles")[0].Value);
            Get<NumericUpDown[]>(career, "titles")[0].Value = 3;
            Click(career, "Speichern");
            Assert.Equal(3, t.Word(0xA4DE78 + 0x1A2));
            StocksView stocks = t.View<StocksView>("stocksView");
            ListView depot = Get<ListView>(stocks, "depot");
            Front(depot);
            // Front brings the depot's tab forward before its items are read and selected.
            Assert.Equal("Autowerke AG", depot.Items[0].Text);
            depot.Items[0].Selected = true;
            Application.DoEvents();
            Get<NumericUpDown>(stocks, "shares").Value = 2000;
            Click(stocks, "Übernehmen");
            // The share count lands in the dword at offset 8 of the second 84-byte entry from
            // 0x8DC6E0.
            Assert.Equal(2000, t.Dword(0x8DC6E0 + 84 + 8));

            // The Trainer menu lists both human managers when it opens; picking one shows its page.
            ToolStripMenuItem menu = t.View<ToolStripMenuItem>("managerMenu");
            menu.ShowDropDown();
            Application.DoEvents();
            Assert.Equal(new[] { "Manager", "Spieler 1: Lars Steiner (SV Nordheim)", "Spieler 2: Udo Fuchs (TuS Suedstadt)" },
                menu.DropDownItems.OfType<ToolStripMenuItem>().Select(i => i.Text));
            // The raw item indexes count one entry that is not a menu item, so index 2 is player
            // 1, checked as the current manager, and index 3 is player 2.
            Assert.True(((ToolStripMenuItem)menu.DropDownItems[2]).Checked);
            menu.DropDownItems[3].PerformClick();
            menu.HideDropDown();
            Application.DoEvents();
            Assert.EndsWith("Manager (Spieler 2)", t.Window.Text);
            Assert.Equal("Udo", Get<TextBox>(manager, "firstName").Text);
            Get<NumericUpDown>(manager, "salary").Value = 71000;
            Click(manager, "Speichern");
            // For manager 2 the salary is checked in its pool record only, 8536 bytes after
            // manager 1's.
            Assert.Equal(71000, t.Dword(Pool2 + 0x100));
        }
    }
}
