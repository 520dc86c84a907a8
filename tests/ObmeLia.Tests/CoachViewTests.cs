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
    private const uint Achievements = 0x7DB180 + 2 * 1552;
    private const uint Competencies = 0x7ACAE2 + 2 * 352;

    private static CoachView Open(ProcessMemory memory) => Shown(new CoachView(memory, new ProcessController(null)));

    private static string Text(Control view, string label) =>
        All(view).OfType<Label>().Single(l => l.Left == 180 && l.Parent.Controls.OfType<Label>().Any(t => t.Text == label && t.Top == l.Top && t != l)).Text;

    [Fact]
    public void TrainerPersonCareerCompetenciesAndStocksReadAndSave()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.Sample))
        using (CoachView view = Open(GameControllerTests.Attach(game, out _, out _)))
        {
            ProcessMemory memory = GameControllerTests.Attach(game, out _, out _);
            memory.WriteBytesAtAddress(Achievements, BitConverter.GetBytes((short)3));
            memory.WriteBytesAtAddress(Competencies + (2 * 6 + 1) * 2, BitConverter.GetBytes((ushort)7));
            memory.WriteBytesAtAddress(Slot + 0x1B, new byte[] { 2 });

            view.RefreshValues(AddressType.OWN, 0);
            Assert.Equal("Max", Input<TextBox>(view, "Vorname").Text);
            Assert.Equal("Mustermann", Input<TextBox>(view, "Nachname").Text);
            Assert.Equal("Teststadt United", Text(view, "Verein"));
            Assert.Equal("SV Beispielhausen", Text(view, "Verein nächste Saison"));
            Assert.Equal("1", Input<TextBox>(view, "Restlaufzeit (Jahre)").Text);
            Assert.Equal("3", Input<TextBox>(view, "Meister").Text);
            Assert.Equal(2, Input<ComboBox>(view, "Trainerstufe").SelectedIndex);
            Assert.Equal("7", Input<TextBox>(view, "Motivation").Text);

            Input<TextBox>(view, "Vorname").Text = "Moritz";
            Input<TextBox>(view, "Alter").Text = "45";
            Input<TextBox>(view, "Gehalt").Text = "5000";
            Input<TextBox>(view, "Vertrauen des Vorstandes").Text = "80";
            Input<TextBox>(view, "Meister").Text = "4";
            Input<TextBox>(view, "Motivation").Text = "9";
            All(view).OfType<CheckBox>().Single(c => c.Text == "Ausstiegsklausel veröffentlicht").Checked = true;
            All(view).OfType<CheckBox>().Single(c => c.Text == "Ausstiegsklausel").Checked = true;
            ButtonOf(view, "Speichern").PerformClick();

            Assert.Equal("Moritz\0\0\0\0", System.Text.Encoding.ASCII.GetString(memory.ReadBytesAtAddress(Slot, 10)));
            Assert.Equal(45, memory.ReadBytesAtAddress(Slot + 0x1A, 1)[0]);
            Assert.Equal(5000, BitConverter.ToInt32(memory.ReadBytesAtAddress(Slot + 0x34, 4), 0));
            Assert.Equal(80, BitConverter.ToInt16(memory.ReadBytesAtAddress(Slot + 0x2C, 2), 0));
            // Bit 0 the clause, bit 7 published.
            Assert.Equal(0x81, memory.ReadBytesAtAddress(Slot + 0x21, 1)[0]);
            Assert.Equal(4, BitConverter.ToInt16(memory.ReadBytesAtAddress(Achievements, 2), 0));
            Assert.Equal(9, BitConverter.ToUInt16(memory.ReadBytesAtAddress(Competencies + (2 * 6 + 1) * 2, 2), 0));
            // The next trainer's slot is untouched.
            Assert.Equal("Erika", memory.ReadStringAtAddress(0x857800, 10, System.Text.Encoding.ASCII));
            Assert.Equal("Moritz", Input<TextBox>(view, "Vorname").Text);
        }
    }
}
