extern alias ObmeLia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ObmeLia::ObmeLia.Controller;
using ObmeLia::ObmeLia.Model;
using Xunit;

using Position = ObmeLia::ObmeLia.Model.PlayerEnums.Position;

public class SaveGameTests
{
    private const uint Ram = SaveGameFile.ModuleBase;

    /// <summary>A blank save game in the year 2001.</summary>
    private static SaveGameFile Blank()
    {
        SaveGameFile file = SaveGameFile.CreateBlank();
        file.WriteInt16(Ram + Settings.AgeReferenceYearOffset, 2001);
        return file;
    }

    private static IEnumerable<GridItem> All(GridItem item)
    {
        yield return item;
        foreach (GridItem child in item.GridItems)
            foreach (GridItem below in All(child))
                yield return below;
    }

    private static GridItem Item(PropertyGrid grid, string label)
    {
        GridItem root = grid.SelectedGridItem;
        while (root.Parent != null)
            root = root.Parent;
        return All(root).First(i => i.GridItemType == GridItemType.Property && i.Label == label);
    }

    /// <summary>The text the grid shows for a property.</summary>
    private static string Shown(PropertyGrid grid, string label)
    {
        GridItem item = Item(grid, label);
        return (string)item.GetType().GetProperty("ValueText").GetValue(item, null);
    }

    /// <summary>
    /// Enters text into a property as the grid does when a user types it and presses Return:
    /// its converter reads the text, the property is set, PropertyValueChanged follows. Returns
    /// false when the grid refuses the text.
    /// </summary>
    private static bool Enter(PropertyGrid grid, string label, string text)
    {
        GridItem item = Item(grid, label);
        object[] args = { text, null };
        return (bool)item.GetType().GetMethod("SetValue", new[] { typeof(object), typeof(string).MakeByRefType() }).Invoke(item, args);
    }

    /// <summary>Opens a property's drop-down editor and ticks the given captions in its list.</summary>
    private static void Tick(PropertyGrid grid, string label, params string[] captions)
    {
        GridItem item = Item(grid, label);
        item.GetType().GetMethod("EditValue").Invoke(item, new object[] { new DropDown(captions) });
    }

    private sealed class DropDown : IWindowsFormsEditorService
    {
        private readonly string[] captions;
        internal DropDown(string[] captions) { this.captions = captions; }
        internal static List<string> Offered = new List<string>();
        public void CloseDropDown() { }
        public DialogResult ShowDialog(Form dialog) => DialogResult.Cancel;
        public void DropDownControl(Control control)
        {
            var list = (CheckedListBox)control;
            Offered = list.Items.Cast<string>().ToList();
            foreach (string caption in captions)
                list.SetItemChecked(list.Items.IndexOf(caption), !list.GetItemChecked(list.Items.IndexOf(caption)));
        }
    }

    [Fact]
    public void PlayerFieldsShowDescriptionsFlagsOfTheirPositionAndPooledNames()
    {
        SaveGameFile file = Blank();
        var calendar = new SaveGameCalendar(file);
        var player = new SaveGamePlayer(file, calendar, 5);
        var other = new SaveGamePlayer(file, calendar, 6);
        using (var form = new Form())
        {
            var grid = new PropertyGrid();
            form.Controls.Add(grid);
            form.Show();
            grid.SelectedObject = player;

            // Enum values show and take their description; the list offers every member's.
            Assert.Equal("keine", Shown(grid, "Verletzung"));
            Assert.True(Enter(grid, "Verletzung", "Achillessehnenanriß"));
            Assert.Equal(PlayerEnums.Injury.Achillessehnenanriss, player.Injury);
            TypeConverter converter = Item(grid, "Verletzung").PropertyDescriptor.Converter;
            Assert.Contains("Achillessehnenreizung", converter.GetStandardValues().Cast<Enum>().Select(v => converter.ConvertToString(v)));
            Assert.False(Enter(grid, "Verletzung", "Beinbruch am Ohr"));

            // Skills and weaknesses name the goalkeeper's bits for a goalkeeper, the field
            // player's otherwise; bits no caption of that group names are kept.
            Assert.True(Enter(grid, "Position", "TO"));
            Assert.True(Enter(grid, "Fähigkeiten", "Fausten, StarkeReflexe"));
            Assert.Equal((PlayerEnums.Skills)0x12, player.Skills);
            Assert.False(Enter(grid, "Fähigkeiten", "Technik"));
            Tick(grid, "Schwächen", "Herauslaufen");
            Assert.Equal(new[] { "Elfmetertoeter", "StarkeReflexe", "Herauslaufen", "Fangsicherheit", "Fausten", "Ballsicherheit" }, DropDown.Offered);
            Assert.Equal((PlayerEnums.Skills)0x04, player.NegativeSkills);

            Assert.True(Enter(grid, "Position", "S"));
            Assert.Equal("Zweikampf, Freistoesse", Shown(grid, "Fähigkeiten"));
            file.WriteUInt16(player.Address + Settings.PlayerRecordSkillsOffset, 0x4002);
            Tick(grid, "Fähigkeiten", "Zweikampf", "Technik");
            Assert.Equal(11, DropDown.Offered.Count);
            Assert.Equal((PlayerEnums.Skills)0x4100, player.Skills);

            // Names go through the save game's name pool: one entry serves both players.
            Assert.True(Enter(grid, "Vorname", "Jürgen"));
            Assert.True(Enter(grid, "Nachname", "Müller"));
            grid.SelectedObject = other;
            Assert.True(Enter(grid, "Nachname", "Müller"));
            Assert.False(Enter(grid, "Vorname", "Maximilian"));
            Assert.False(Enter(grid, "Vorname", " "));
            Assert.Equal(new[] { "Jürgen", "Müller" }, new[] { file.GetName(0), file.GetName(1) });
            Assert.Equal(2, file.NameCount);
            Assert.Equal(1, file.ReadUInt16(other.Address + 2));
        }
    }
}
