/*
 * Drives the club screen of the Trainer form against a GameStandIn process. Each test builds the
 * game from the sample's club section, attaches a Trainer through Start, clicks a Verein menu
 * item, then reads the ClubView's private controls by reflection. Edits go in through Type, which
 * pushes a box's bindings, or through direct property sets and reflected OnClick and OnMouseClick
 * calls, since the form is not shown. After Save the tests read game memory at fixed addresses to
 * check the working copy, the club record and tables outside both. The using blocks dispose the
 * Trainer before the game.
 */
extern alias ObmeLia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ObmeLia::AnstossTrainer.Shared;
using ObmeLia::ObmeLia.Controller;
using ObmeLia::ObmeLia.Model;
using ObmeLia::ObmeLia.View;
using Xunit;
using Entry = ObmeLia::ObmeLia.Controller.ClubSquads.Entry;
using Country = ObmeLia::ObmeLia.Model.PlayerEnums.Country;
using Trainer = ObmeLia::ObmeLia.Trainer;

/// <summary>
/// The Verein screen against the game stand-in holding stubs/a2-sample.txt: the human club is
/// Teststadt United (England, id 1, record 2, working copy 0x822D00), managed by Max.
/// </summary>
public class ClubViewTests
{
    private const uint Copy = 0x822D00;
    /// <summary>
    /// Base of the own club's record. Offsets such as +420 for wealth and +20 for the short name
    /// are added to it, while Copy holds the same wealth at +340.
    /// </summary>
    private const uint Record = 0x888B88;

    /// <summary>
    /// Looks up a private instance field by name. A wrong name makes GetField return null and the
    /// call throw NullReferenceException, and a wrong T throws InvalidCastException, so a renamed
    /// control fails every test that reads it.
    /// </summary>
    private static T Get<T>(object owner, string field)
    {
        return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    /// <summary>The Trainer as Program starts it, attached to the stand-in, with a menu item clicked.</summary>
    private static Trainer Start(GameStandIn game, string menu, string item)
    {
        var trainer = new Trainer();
        // Attaches by the GameStandIn's process id and stops the test here if attaching fails; the
        // out flag from AttachGame is not used.
        Assert.True(trainer.Memory.AttachGame(Process.GetProcessById(game.Process.Id), out bool isGog));
        Click(trainer, menu, item);
        return trainer;
    }

    private static void Click(Trainer trainer, string menu, string item)
    {
        // Single throws unless the form has exactly one MenuStrip and each caption matches exactly
        // one entry, so a duplicated or renamed caption breaks Start and Click.
        var bar = trainer.Controls.OfType<MenuStrip>().Single();
        bar.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == menu).DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == item).PerformClick();
    }

    /// <summary>Types a value into a bound box as the user does: the binding takes it when the box is left.</summary>
    private static void Type(ClubView view, string box, string text)
    {
        var input = Get<TextBox>(view, box);
        // A binding writes back once its box has a window, as every box of a shown screen has.
        IntPtr handle = input.Handle;
        input.Text = text;
        // WriteValue pushes the new text into the bound object at once, as leaving the box would;
        // without it the model keeps the old value and Save writes that.
        foreach (Binding binding in input.DataBindings) binding.WriteValue();
    }

    /// <summary>A click as the user's; PerformClick needs a shown window.</summary>
    private static void Press(ClubView view, string button)
    {
        // OnClick is protected, so it is reached by reflection; it raises the button's Click
        // handlers directly, without a check that the window is visible.
        typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<Button>(view, button), new object[] { EventArgs.Empty });
    }

    private static void Save(ClubView view)
    {
        Press(view, "SaveBtn");
    }

    private static byte[] Read(ProcessMemory memory, uint address, int length)
    {
        return memory.ReadBytesAtAddress(address, length);
    }

    [Fact]
    public void OwnClubShowsEveryTabAndSaveWritesWorkingCopyAndRecord()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("club")))
        using (Trainer trainer = Start(game, "Verein", "Eigener"))
        {
            // The Eigener click leaves the screen loaded with the human club, which the asserts
            // below read box by box.
            ClubView view = trainer.ClubView;
            Assert.EndsWith(":: Eigener Verein", trainer.Text);
            Assert.Equal("Teststadt United", Get<TextBox>(view, "ClubNameInput").Text);
            Assert.Equal("Stadion am Testfeld", Get<TextBox>(view, "StadiumNameInput").Text);
            Assert.Equal("2500000", Get<TextBox>(view, "WealthInput").Text);
            Assert.Equal("55", Get<TextBox>(view, "TeamCohesionInput").Text);
            // Replace turns a period group separator into a comma, so 30300 compares as "30,300"
            // under either culture's formatting.
            Assert.Equal("30,300", Get<Label>(view, "CapacityValue").Text.Replace('.', ','));
            Assert.Equal("TSU", Get<TextBox>(view, "ShortNameInput").Text);
            Assert.Equal("Teststadt", Get<TextBox>(view, "TownInput").Text);
            Assert.Equal(ClubEnums.FanTurnout.Viele, Get<ComboBox>(view, "FanTurnoutInput").SelectedValue);
            Assert.Equal("Max Mustermann", Get<Label>(view, "ManagerValue").Text);
            Assert.Equal("60", Get<TextBox>(view, "BoardTrustInput").Text);
            Assert.Equal("320", Get<TextBox>(view, "MapXInput").Text);
            Assert.Equal("SV Beispielhausen", Get<ComboBox>(view, "ArchRivalInput").Text);
            Assert.Equal(ClubEnums.ShirtPattern.Laengs, Get<JerseyView>(view, "JerseyEditor").Club.GetShirtPattern(0));
            // SelectedValue is boxed, so the expected value must be a byte as well; an int 3 would
            // not compare equal.
            Assert.Equal((byte)3, Get<ComboBox>(view, "FreeKicksInput").SelectedValue);
            Assert.Equal("Hans", Get<TextBox>(view, "CoTrainerFirstnameInput").Text);
            Assert.Equal("Maier", Get<TextBox>(view, "GoalkeeperCoachLastnameInput").Text);
            Assert.Equal((byte)9, Get<ComboBox>(view, "CoTrainerCompetenceInput").SelectedValue);

            Type(view, "WealthInput", "3000000");
            Type(view, "ShortNameInput", "TSX");
            Type(view, "CoTrainerSalaryInput", "130000");
            Type(view, "CoTrainerLastnameInput", "Maier");
            // Set without writing its binding back, yet the read at 0x859184 after Save still
            // expects 70.
            Get<TextBox>(view, "BoardTrustInput").Text = "70";
            // Block F is finished: its 4000 seats now count.
            var plan = Get<StadiumPlan>(view, "StadiumPlanView");
            // Block index 5 is the sixth block, F, counting A as 0. The click lands two pixels
            // inside the rectangle's top-left corner, so the plan's hit test finds that block.
            Rectangle blockF = plan.BlockBounds(5);
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(plan, new object[] { new MouseEventArgs(MouseButtons.Left, 1, blockF.X + 2, blockF.Y + 2, 0) });
            // The click selected the block, whose remaining weeks read 6; entering 0 is what
            // finishes it.
            Assert.Equal("6", Get<TextBox>(view, "BlockWeeksInput").Text);
            Get<TextBox>(view, "BlockWeeksInput").Text = "0";
            Save(view);

            ProcessMemory memory = trainer.Memory;
            Assert.Equal(3000000, BitConverter.ToInt32(Read(memory, Copy + 340, 4), 0));
            Assert.Equal(3000000, BitConverter.ToInt32(Read(memory, Record + 420, 4), 0));
            // Four bytes: the three letters and a terminating zero.
            Assert.Equal("TSX\0", System.Text.Encoding.ASCII.GetString(Read(memory, Record + 20, 4)));
            // 30300 seats before plus the 4000 of block F gives 34300. It is expected in the
            // working copy and at offset 52 of the record's block at +1260.
            Assert.Equal(34300, BitConverter.ToInt32(Read(memory, Copy + 2128, 4), 0));
            Assert.Equal(34300, BitConverter.ToInt32(Read(memory, Record + 1260 + 52, 4), 0));
            Assert.Equal(130000, BitConverter.ToInt32(Read(memory, 0x880054, 4), 0));
            // The existing pool name is pointed at rather than appended.
            Assert.Equal(3, BitConverter.ToUInt16(Read(memory, 0x88005A, 2), 0));
            // 0x859184 is the trainer slot 0x859158 plus 0x2C, where the Trainer screen saves
            // board trust too.
            Assert.Equal(70, BitConverter.ToInt16(Read(memory, 0x859184, 2), 0));
            // Untouched values are written back as read.
            Assert.Equal(new byte[] { 0x13, 0x00, 0x03, 0x0B, 0x0B, 0x0B }, Read(memory, Record + 224, 6));
        }
    }

    [Fact]
    public void OtherClubIsChosenInTheBoxesAndSavedToItsRecordOnly()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("club")))
        using (Trainer trainer = Start(game, "Verein", "Anderer"))
        {
            ClubView view = trainer.ClubView;
            // Nothing chosen yet: the first club of the list.
            Assert.Equal("FC Musterstadt", Get<TextBox>(view, "ClubNameInput").Text);
            Assert.Equal("Computer", Get<Label>(view, "ManagerValue").Text);
            // Board trust is not editable for a computer-managed club.
            Assert.False(Get<TextBox>(view, "BoardTrustInput").Enabled);
            Type(view, "WealthInput", "1234");
            Save(view);
            // The other club's record starts at 0x887CA8 and keeps wealth at the same +420. The
            // own working copy still holds its original 2500000.
            Assert.Equal(1234, BitConverter.ToInt32(Read(trainer.Memory, 0x887CA8 + 420, 4), 0));
            Assert.Equal(2500000, BitConverter.ToInt32(Read(trainer.Memory, Copy + 340, 4), 0));

            var country = Get<ComboBox>(view, "ClubCountryInput");
            // Choosing a country refills the club list. The own club comes first for England, and
            // the title switches to Vereinsdaten with its name.
            country.SelectedItem = country.Items.Cast<object>().Single(c => c.ToString() == "England");
            Assert.Equal("Teststadt United", Get<TextBox>(view, "ClubNameInput").Text);
            Assert.EndsWith(":: Vereinsdaten: Teststadt United", trainer.Text);
            // ChosenClub keeps the pick, so the next Anderer click reopens this club rather than
            // the first of the list.
            Assert.Equal("Teststadt United", view.ChosenClub.Name);
            // Anderer Verein shows the chosen club again.
            Click(trainer, "Verein", "Anderer");
            Assert.Equal("Teststadt United", Get<TextBox>(view, "ClubNameInput").Text);
        }
    }

    [Fact]
    public void BudgetBankAndAssociationAreReadAndSaved()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("club")))
        using (Trainer trainer = Start(game, "Verein", "Eigener"))
        {
            ClubView view = trainer.ClubView;
            ProcessMemory memory = trainer.Memory;
            Assert.Equal("15", Get<TextBox>(view, "standingPriceInput").Text);
            Assert.Equal("8", Get<TextBox>(view, "loanRateInput").Text);
            Assert.Equal("45", Get<TextBox>(view, "sharePriceInput").Text);
            Assert.True(Get<TextBox>(view, "sharePriceInput").Enabled);
            // Same separator normalisation as for the capacity: 100000 issued shares.
            Assert.Equal("100,000", Get<Label>(view, "issuedSharesValue").Text.Replace('.', ','));
            var club = Get<Club>(view, "club");
            Assert.Equal(new[] { 1000000 }, club.Loans.Select(l => l.Amount));
            Assert.Equal(7.75m, club.Loans[0].Rate);
            Assert.Equal(220000, club.Investments.Single().Value);
            // One checkbox per requirement flag, keyed by the enum value.
            var requirements = Get<Dictionary<ClubEnums.Requirement, CheckBox>>(view, "requirementInputs");
            Assert.True(requirements[ClubEnums.Requirement.TransferLimit].Checked);
            Assert.True(Get<TextBox>(view, "transferLimitInput").Enabled);
            Assert.False(Get<TextBox>(view, "debtLimitInput").Enabled);

            // The surplus excludes the limit; a second loan takes the loan rate.
            requirements[ClubEnums.Requirement.TransferSurplus].Checked = true;
            // Transfer surplus and transfer limit exclude each other, so ticking one clears the
            // other.
            Assert.False(requirements[ClubEnums.Requirement.TransferLimit].Checked);
            Get<ComboBox>(view, "nextPointDeductionInput").SelectedIndex = 2;
            // Adds a second loan next to the existing one of 1000000.
            Press(view, "addLoanButton");
            Type(view, "overdraftRateInput", "11");
            Type(view, "standingPriceInput", "18");
            club.LawFirm = 4;
            Save(view);
            // The changed law firm is planned too; the statistics keep the game's plan.
            Assert.Equal(new byte[] { 4, 2, 1, 4, 1, 1 }, Read(memory, Copy + 880, 6));
            // The byte at Copy+256 is the requirement flag set: the spectator limit stays and the
            // surplus replaces the limit.
            Assert.Equal(ClubEnums.Requirement.SpectatorLimit | ClubEnums.Requirement.TransferSurplus, (ClubEnums.Requirement)Read(memory, Copy + 256, 1)[0]);
            // The three association bytes from Copy+255 equal those at Record+245, so Save writes
            // both places alike.
            Assert.Equal(Read(memory, Copy + 255, 3), Read(memory, Record + 245, 3));
            Assert.Equal(8, Read(memory, Copy + 255, 1)[0]);
            Assert.Equal(1000000, BitConverter.ToInt32(Read(memory, Copy + 368, 4), 0));
            Assert.Equal(800, BitConverter.ToInt16(Read(memory, Copy + 374, 2), 0));
            // The overdraft rate typed as 11 is stored as the 16-bit value 1100, in hundredths of
            // a percent.
            Assert.Equal(1100, BitConverter.ToInt16(Read(memory, 0x826708, 2), 0));
            // The standing price 18 is read from the record at +706 as a 16-bit value.
            Assert.Equal(18, BitConverter.ToInt16(Read(memory, Record + 706, 2), 0));

            // Removing the first loan moves the second into slot 0 and clears slot 1.
            Get<DataGridView>(view, "loansGrid").CurrentCell = Get<DataGridView>(view, "loansGrid").Rows[0].Cells[0];
            Press(view, "removeLoanButton");
            Save(view);
            Assert.Equal(new byte[20], Read(memory, Copy + 368, 20));
        }
    }

    [Fact]
    public void PlannerAddsMovesAndCancelsAppointments()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("club")))
        using (Trainer trainer = Start(game, "Verein", "Eigener"))
        {
            ClubView view = trainer.ClubView;
            var list = Get<ListView>(view, "appointmentList");
            // The list reports a selection once it has a window, as on a shown screen.
            IntPtr handle = list.Handle;
            Assert.Empty(list.Items);
            // AddableKinds holds the kind codes offered in newKindInput, so the index of code 19
            // selects the club festival.
            Get<ComboBox>(view, "newKindInput").SelectedIndex = Array.IndexOf(AppointmentPlan.AddableKinds, (byte)19);
            // Today is day 3 of the plan, so day 4 is the first free one.
            Assert.Equal("Do Tag 11", Get<ComboBox>(view, "newDayInput").Text);
            Press(view, "appointmentAddButton");
            Assert.Equal("Vereinsfest am Do Tag 11 angelegt.", Get<Label>(view, "appointmentStatus").Text);
            Assert.Equal(new[] { "Vereinsfest" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text));
            // The plan keeps one 8-byte entry per day from Copy+3112, with the kind in byte 1. Day
            // 4 is Copy+3112+32+1 = Copy+3145.
            Assert.Equal(19, Read(trainer.Memory, Copy + 3112 + 4 * 8 + 1, 1)[0]);

            // Selecting works only because the list's handle was created above.
            list.Items[0].Selected = true;
            var move = Get<ComboBox>(view, "appointmentMoveInput");
            // Index 1 of the move choices is Sa Tag 13, two days after the festival's day.
            move.SelectedIndex = 1;
            Press(view, "appointmentMoveButton");
            Assert.Equal("Vereinsfest auf Sa Tag 13 verschoben.", Get<Label>(view, "appointmentStatus").Text);
            list.Items[0].Selected = true;
            Press(view, "appointmentCancelButton");
            Assert.Empty(list.Items);
            // All 42 day entries, 336 bytes, are zero again after the cancel.
            Assert.Equal(new byte[42 * 8], Read(trainer.Memory, Copy + 3112, 42 * 8));

            // A camp starts on a week's first day; a friendly is against a club of the list.
            Get<ComboBox>(view, "newKindInput").SelectedIndex = 0;
            // Kind 0 is the camp. Its first offered day is a Sunday, the first day of a week,
            // later than the festival's first free day.
            Assert.Equal("So Tag 14", Get<ComboBox>(view, "newDayInput").Text);
            Press(view, "appointmentAddButton");
            Get<ComboBox>(view, "newKindInput").SelectedIndex = 1;
            // The opponent box starts at the first club of the list.
            Assert.Equal("FC Musterstadt", Get<ComboBox>(view, "newOpponentInput").Text);
            Press(view, "appointmentAddButton");
            // The friendly, added after the camp, is listed first.
            Assert.Equal(new[] { "Freundschaftsspiel", "Trainingslager" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text));
            Assert.Equal("gegen FC Musterstadt", list.Items[0].SubItems[3].Text);
        }
    }

    [Fact]
    public void LiveMatchTacticsAndBenchAreAppliedOnSave()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("club")))
        using (Trainer trainer = Start(game, "Verein", "Eigener"))
        {
            ClubView view = trainer.ClubView;
            // Minute, score and opponent of the running match are read into one label.
            Assert.Equal("37. Minute, 2:1 gegen FC Musterstadt", Get<Label>(view, "liveStatusValue").Text);
            Assert.Equal("Normal", Get<ComboBox>(view, "liveAttitudeInput").Text);
            var bench = Get<ComboBox[]>(view, "liveBenchInputs");
            // Bench places are ComboBoxes whose values are ushort member ids.
            Assert.Equal((ushort)100, bench[0].SelectedValue);
            // Player 100 already sits on place 1, so place 2 offers only the empty place and 101.
            Assert.Equal(new ushort[] { 0, 101 }, bench[1].Items.Cast<NationalSquads.Member>().Select(m => m.Id));

            Get<ComboBox>(view, "liveAttitudeInput").SelectedIndex = 5;
            bench[1].SelectedValue = (ushort)101;
            Save(view);
            ProcessMemory memory = trainer.Memory;
            // Attitude index 5 is written as the byte 5 at 0x82E4E4.
            Assert.Equal(5, Read(memory, 0x82E4E4, 1)[0]);
            Assert.Equal(1 | 4, Read(memory, 0x82E6A0, 1)[0]);
            // Bench places are 16-bit ids: 100, then 101, then an empty place as 0.
            Assert.Equal(new byte[] { 100, 0, 101, 0, 0, 0 }, Read(memory, Copy + 2322, 6));
            // The effort was not touched and stays as the game had it.
            Assert.Equal(4, Read(memory, 0x82E4E6, 1)[0]);
        }
    }
}
