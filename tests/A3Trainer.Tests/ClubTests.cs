/*
 * Exercises the trainer's club views against a game process. Each test opens a view through the
 * menu, reads the shown values, edits controls found by their field names and clicks a button by
 * its caption. It then reads the game's memory at fixed addresses to confirm what was written. The
 * constants tie those addresses to the first club record, its game copy and the finance block
 * before that copy, so most edits are checked in every place that holds them.
 */
extern alias A3Trainer;
using System.Linq;
using System.Windows.Forms;
using A3Trainer::A3_Trainer.View;
using Xunit;
using static Trainer;

public class ClubTests
{
    // Club 1/0 (serial 0), its game copy and the finance block before it, club 1/1 (serial 1).
    const uint Club0 = 0x1A72FF8, Copy0 = 0x1D01000, Finances0 = Copy0 - 0x278, Club1 = Club0 + 2448;
    const uint Stadium0 = 0x1A48138 + 32, GameBlock = 0x1D09000;

    [Fact]
    public void IdentityStadiumAndInvestmentsReadAndSave()
    {
        using (var t = new Trainer())
        {
            t.Menu("Verein", "Eigener Verein");
            Assert.EndsWith("Verein: SV Nordheim", t.Window.Text);
            IdentityView identity = t.View<IdentityView>("identityView");
            Assert.Equal("Die SVN-Fans", Get<TextBox>(identity, "fanName").Text);
            Get<TextBox>(identity, "fanName").Text = "Nordlichter";
            Get<ComboBox>(identity, "friend").SelectedIndex = 1;
            Click(identity, "Speichern");
            Assert.Equal("Nordlichter", t.Text(Club0 + 0x6A, 20));
            // The friendship is entered on both sides, in record and game copy.
            Assert.Equal(new byte[] { 1 }, t.Read(Club0 + 0x121, 1));
            Assert.Equal(new byte[] { 1 }, t.Read(Copy0 + 0xF3, 1));
            Assert.Equal(new byte[] { 0 }, t.Read(Club1 + 0x121, 1));

            StadiumView stadium = t.View<StadiumView>("stadiumView");
            Assert.Equal("Stadion Nordheim", Get<TextBox>(stadium, "stadiumName").Text);
            Get<TextBox>(stadium, "stadiumName").Text = "Nordpark";
            Click(stadium, "Speichern");
            // The block and both copies in the game block, whose club uses this stadium.
            foreach (uint block in new[] { Stadium0, GameBlock + 18736, GameBlock + 19360 })
                Assert.Equal("Nordpark", t.Text(block + 2, 30));

            InvestmentsView investments = t.View<InvestmentsView>("investmentsView");
            ListView list = Get<ListView>(investments, "list");
            Front(list);
            Assert.Equal(1, list.Items.Count);
            list.Items[0].Selected = true;
            // DoEvents lets the pending selection change be handled before the amount is set, so
            // the value goes to the selected investment.
            Application.DoEvents();
            Get<NumericUpDown>(investments, "amount").Value = 300000;
            Click(investments, "Wert setzen");
            // The amount lands eight bytes into the entry at 0x650, in both the club record and
            // the finance block.
            Assert.Equal(300000, t.Dword(Club0 + 0x650 + 8));
            Assert.Equal(300000, t.Dword(Finances0 + 0x650 + 8));
        }
    }

    [Fact]
    public void ClubFinancesAndBoardReadAndSave()
    {
        using (var t = new Trainer())
        {
            t.Menu("Verein", "Eigener Verein");
            ClubView club = t.View<ClubView>("clubView");
            Assert.Equal("SVN", Get<TextBox>(club, "shortName").Text);
            Assert.Equal("mit Vertrag", Get<Label>(club, "adsContract").Text);
            Assert.Equal("neutral", Get<Label>(club, "imageText").Text);
            Get<TextBox>(club, "clubName").Text = "SV Nordheim 05";
            Get<NumericUpDown>(club, "ads").Value = 900000;
            Get<NumericUpDown>(club, "image").Value = 50;
            Click(club, "Speichern");
            Assert.Equal("Gespeichert", Get<Label>(club, "status").Text);
            Assert.Equal("SV Nordheim 05", t.Text(Club0 + 0x20, 20));
            Assert.Equal("SV Nordheim 05", t.Text(Copy0 + 2, 20));
            // The ad sum uses offset 0x81C in both the club record and the finance block, while
            // the image value goes as one byte into the game copy.
            Assert.Equal(900000, t.Dword(Club0 + 0x81C));
            Assert.Equal(900000, t.Dword(Finances0 + 0x81C));
            Assert.Equal(new byte[] { 50 }, t.Read(Copy0 + 0x10F, 1));

            FinancesView finances = t.View<FinancesView>("financesView");
            Assert.Equal("1 über 1,000,000 DM", Get<Label>(finances, "loans").Text);
            // 6,234,567 is expected to come out below as 62 steps.
            Get<NumericUpDown>(finances, "overdraft").Value = 6234567;
            Get<NumericUpDown[]>(finances, "rates")[3].Value = 9;
            Click(finances, "Speichern");
            // The overdraft is kept in steps of 100,000 in both finance blocks.
            Assert.Equal(62, t.Word(Club0 + 0x768));
            Assert.Equal(62, t.Word(Finances0 + 0x768));
            // The fourth rate is checked as a word at a fixed address outside the club blocks.
            Assert.Equal(9, t.Word(0xB5CC86));
            Click(finances, "Kredite erlassen");
            Assert.Equal("1,000,000 DM gutgeschrieben", Get<Label>(finances, "status").Text);
            // Forgiving the loans credits the 1,000,000 DM of the single loan shown earlier, so
            // the finance dword ends at 6,000,000 and byte 15 of the entry at 0x590 is cleared.
            Assert.Equal(6000000, t.Dword(Finances0 + 0x488));
            Assert.Equal(0, t.Read(Club0 + 0x590 + 15, 1)[0]);
            Click(finances, "An die Börse");
            // Listing raises the count to 3 and writes the club name into the entry at index 2 of
            // the 264-byte entries, the last one for that count; bit 0 of the dword at 0x924 marks
            // the club as listed.
            Assert.Equal(3, t.Dword(0x8BE428));
            Assert.Equal("SV Nordheim 05", t.Text(0x8BE43C + 2 * 264, 28));
            Assert.Equal(1, t.Dword(Club0 + 0x924) & 1);
            Assert.Equal("Der Verein ist an der Börse.", Get<Label>(finances, "listed").Text);

            BoardView board = t.View<BoardView>("boardView");
            Assert.Equal("Berg", Get<TextBox[]>(board, "lastNames")[0].Text);
            Get<TextBox[]>(board, "lastNames")[0].Text = "Bergmann";
            Get<NumericUpDown[]>(board, "founded")[2].Value = 1906;
            Get<NumericUpDown[]>(board, "record")[3].Value = 40;
            Click(board, "Speichern");
            Assert.Equal(34, t.Word(Club0 + 0x8F2));
            Assert.Equal(1906, t.Word(Club0 + 0x922));
            Assert.Equal(40, t.Dword(Club0 + 0x888));
            // A date that does not exist is refused.
            Get<NumericUpDown[]>(board, "founded")[0].Value = 31;
            Get<NumericUpDown[]>(board, "founded")[1].Value = 2;
            Click(board, "Speichern");
            Assert.Equal("Ungültiges Datum", Get<Label>(board, "status").Text);
            // The two bytes just before the year at 0x922 still hold 1 and 7, so the refused date
            // writes nothing.
            Assert.Equal(new byte[] { 1, 7 }, t.Read(Club0 + 0x920, 2));
        }
    }

    [Fact]
    public void OtherClubThroughThePickerStrip()
    {
        using (var t = new Trainer())
        {
            t.Menu("Verein", "Anderer Verein");
            ComboBox clubs = Get<ComboBox>(t.View<ClubPicker>("clubPicker"), "clubBox");
            // The club is found by its display text; if it were missing, FindIndex would give -1,
            // leaving no club selected, and the title check would fail.
            clubs.SelectedIndex = clubs.Items.Cast<object>().ToList().FindIndex(c => c.ToString() == "TuS Suedstadt");
            // DoEvents lets the selection change reach the window title and the club view before
            // they are checked.
            Application.DoEvents();
            Assert.EndsWith("Verein: TuS Suedstadt", t.Window.Text);
            Assert.Equal("TUS", Get<TextBox>(t.View<ClubView>("clubView"), "shortName").Text);
        }
    }
}
