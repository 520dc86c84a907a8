extern alias ObmeLia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ObmeLia::ObmeLia.Controller;
using ObmeLia::ObmeLia.Model;
using ObmeLia::ObmeLia.View;
using Xunit;

using Country = ObmeLia::ObmeLia.Model.PlayerEnums.Country;
using Trainer = ObmeLia::ObmeLia.Trainer;

public class SaveGameTests : IDisposable
{
    private const uint Ram = SaveGameFile.ModuleBase;
    private readonly string folder = Path.Combine(Path.GetTempPath(), "savegame-" + Guid.NewGuid().ToString("N"));
    private readonly string path;

    /// <summary>
    /// A save game as the editor fills it, written by SaveGameFile: the year 2001 with England as
    /// main country, two clubs in Deutschland (one with two players and an amateur), one in
    /// England, and two managers, the second without a name.
    /// </summary>
    public SaveGameTests()
    {
        Directory.CreateDirectory(folder);
        path = Path.Combine(folder, "liga.gld");
        SaveGameFile file = SaveGameFile.CreateBlank();
        file.WriteInt16(Ram + Settings.AgeReferenceYearOffset, 2001);
        file.WriteInt16(Ram + Settings.BonusCountryCountOffset + 2, (short)Country.England);
        file.WriteInt16(Ram + Settings.ActiveTrainerCountOffset, 2);
        // England plays league system 1, whose clubs start at slot 124; Deutschland keeps system 0.
        file.WriteByte(Ram + Settings.LeagueSystemByCountryOffset + (uint)Country.England, 1);
        SaveGameEditor editor = SaveGameEditor.For(file);
        string[] names = { "Jürgen Müller", "Hans Meier", "Kai Müllner" };
        for (ushort id = 1; id <= names.Length; id++)
        {
            editor.Player(id).Firstname = names[id - 1].Split(' ')[0];
            editor.Player(id).Lastname = names[id - 1].Split(' ')[1];
        }
        Club(editor, 3, 1, Country.Deutschland, "Zebra Zwickau", new ushort[] { 1, 2 }, new ushort[] { 3 });
        Club(editor, 7, 2, Country.Deutschland, "Adler Aachen", new ushort[0], new ushort[0]);
        Club(editor, 130, 1, Country.England, "Lions Leeds", new ushort[0], new ushort[0]);
        editor.Coaches[0].Lastname = "Hansen";
        file.Save(path);
    }

    /// <summary>Id, country, squad and amateurs have no setter: they are written as SaveGameClub lays them out.</summary>
    private static void Club(SaveGameEditor editor, int slot, byte id, Country country, string name, ushort[] squad, ushort[] amateurs)
    {
        var club = new SaveGameClub(editor, slot) { Name = name };
        editor.File.WriteByte(club.Address + 0xF4, id);
        editor.File.WriteByte(club.Address + 0xF8, (byte)country);
        editor.File.WriteInt16(club.Address + 0xDE, (short)squad.Length);
        editor.File.WriteByte(club.Address + 0x5BD, (byte)amateurs.Length);
        for (int i = 0; i < squad.Length; i++)
            editor.File.WriteUInt16(club.Address + 0x570 + (uint)i * 2, squad[i]);
        for (int i = 0; i < amateurs.Length; i++)
            editor.File.WriteUInt16(club.Address + 0x5BE + (uint)i * 2, amateurs[i]);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    private static SaveGameView Opened(SaveGameEditor editor)
    {
        var form = new Form();
        var view = new SaveGameView();
        form.Controls.Add(view);
        form.Show();
        view.ShowSaveGame(editor);
        return view;
    }

    private static PropertyGrid Grid(SaveGameView view) => (PropertyGrid)view.Controls["SaveGameGrid"];

    private static string[] Labels(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

    private static void Search(SaveGameView view, string text)
    {
        view.Controls["SearchInput"].Text = text;
        ((Button)view.Controls["SearchButton"]).PerformClick();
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
    public void SaveGameOpensAsATreeAndADamagedOneIsRefused()
    {
        SaveGameView view = Opened(SaveGameEditor.Open(path));
        using (view.FindForm())
        {
            TreeView tree = view.Tree;
            // The main country comes first; countries without clubs are left out.
            Assert.Equal(new[] { "Spielstand", "Manager", "England", "Deutschland" }, Labels(tree.Nodes));
            Assert.IsType<SaveGameOverview>(view.SelectedEntry);
            Assert.Equal("England", Shown(Grid(view), "Hauptland"));
            Assert.Equal(new[] { "Hansen", "Manager 2" }, Labels(tree.Nodes[1].Nodes));
            TreeNode germany = tree.Nodes[3];
            Assert.Equal(new[] { "Adler Aachen", "Zebra Zwickau" }, Labels(germany.Nodes));

            // A club's squad comes on expanding, its amateurs in their own node.
            germany.Nodes[1].Expand();
            germany.Nodes[0].Expand();
            Assert.Equal(new[] { "Jürgen Müller", "Hans Meier", "Amateure" }, Labels(germany.Nodes[1].Nodes));
            Assert.Equal(new[] { "Kai Müllner" }, Labels(germany.Nodes[1].Nodes[2].Nodes));
            Assert.Empty(germany.Nodes[0].Nodes);

            tree.SelectedNode = germany.Nodes[1].Nodes[1];
            Assert.Equal((ushort)2, ((SaveGamePlayer)view.SelectedEntry).Id);
            tree.SelectedNode = germany;
            Assert.Null(view.SelectedEntry);

            byte[] content = File.ReadAllBytes(path);
            string damaged = Path.Combine(folder, "kaputt.gld");
            File.WriteAllBytes(damaged, content.Take(content.Length - 1).ToArray());
            Assert.Throws<InvalidDataException>(() => SaveGameEditor.Open(damaged));
            File.WriteAllBytes(damaged, new byte[10]);
            Assert.Throws<InvalidDataException>(() => SaveGameEditor.Open(damaged));
        }
    }

    [Fact]
    public void PlayersAreFoundByName()
    {
        SaveGameView view = Opened(SaveGameEditor.Open(path));
        using (view.FindForm())
        {
            Search(view, " müll ");
            Assert.Equal("Suche (2)", view.Tree.Nodes[0].Text);
            Assert.Equal(new[] { "Jürgen Müller", "Kai Müllner" }, Labels(view.Tree.Nodes[0].Nodes));
            Assert.Same(view.Tree.Nodes[0].Nodes[0], view.Tree.SelectedNode);
            Assert.Equal((ushort)1, ((SaveGamePlayer)view.SelectedEntry).Id);

            // The search node is reused; a blank text finds nothing.
            Search(view, "");
            Assert.Equal(new[] { "Suche (0)", "Spielstand", "Manager", "England", "Deutschland" }, Labels(view.Tree.Nodes));

            // More hits than the limit are cut and marked.
            SaveGameFile file = view.Editor.File;
            for (ushort id = 10; id < 260; id++)
                file.WriteUInt16(SaveGamePlayer.AddressOf(id) + 2, 1);
            Search(view, "Müller");
            Assert.Equal("Suche (200+)", view.Tree.Nodes[0].Text);
            Assert.Equal(200, view.Tree.Nodes[0].Nodes.Count);

            view.Clear();
            Assert.Empty(view.Tree.Nodes);
            Assert.False(view.Controls["SearchButton"].Enabled);
        }
    }

    [Fact]
    public void FieldsAreEditedInTheGridAndTheEditsSaved()
    {
        SaveGameView view = Opened(SaveGameEditor.Open(path));
        using (view.FindForm())
        {
            PropertyGrid grid = Grid(view);
            int modified = 0;
            view.Modified += (s, e) => modified++;
            TreeNode zebra = view.Tree.Nodes[3].Nodes[1];
            zebra.Expand();
            Search(view, "Jürgen");
            var player = (SaveGamePlayer)view.SelectedEntry;

            // A name goes through the name pool and relabels every node of the player.
            int names = view.Editor.File.NameCount;
            Assert.True(Enter(grid, "Nachname", "Meier"));
            Assert.Equal(names, view.Editor.File.NameCount);
            Assert.True(Enter(grid, "Nachname", "Schäfer"));
            Assert.Equal(names + 1, view.Editor.File.NameCount);
            Assert.False(Enter(grid, "Vorname", "Maximilian"));
            Assert.False(Enter(grid, "Vorname", " "));
            Assert.Equal("Jürgen Schäfer", view.Tree.Nodes[0].Nodes[0].Text);
            Assert.Equal("Jürgen Schäfer", zebra.Nodes[0].Text);
            Assert.Equal(2, modified);
            Assert.True(view.Editor.File.IsModified);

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
            view.Editor.File.WriteUInt16(player.Address + Settings.PlayerRecordSkillsOffset, 0x4002);
            Tick(grid, "Fähigkeiten", "Zweikampf", "Technik");
            Assert.Equal(11, DropDown.Offered.Count);
            Assert.Equal((PlayerEnums.Skills)0x4100, player.Skills);
            Assert.True(Enter(grid, "Eigenschaften", "Talent, Treter"));
            Assert.Equal("Treter, Talent", Shown(grid, "Eigenschaften"));

            // A club: its name relabels the node, rivals are picked by name, a stand block
            // changes the capacity.
            view.Tree.SelectedNode = zebra;
            Assert.True(Enter(grid, "Name", "Zebra Zwönitz"));
            Assert.Equal("Zebra Zwönitz", zebra.Text);
            Assert.True(Enter(grid, "Vorstand", "Ungeduldig"));
            Assert.True(Enter(grid, "Erzrivale", "Adler Aachen"));
            Assert.Equal((byte)2, ((SaveGameClub)zebra.Tag).ArchRivalId);
            Assert.False(Enter(grid, "Erzrivale", "Lions Leeds"));
            Assert.True(Enter(grid, "Sitzplätze", "500"));
            Assert.True(Enter(grid, "Stehplätze", "1000"));
            Assert.Equal("1500", Shown(grid, "Kapazität"));

            // A manager: the name relabels the node, the level picks the row of competencies.
            view.Tree.SelectedNode = view.Tree.Nodes[2].Nodes[1];
            Assert.True(Enter(grid, "Vorname", "Uwe"));
            Assert.Equal("Uwe", view.Tree.Nodes[2].Nodes[1].Text);
            Assert.True(Enter(grid, "Verhandlungsgeschick", "7"));
            Assert.True(Enter(grid, "Trainerstufe", "2"));
            Assert.Equal("0", Shown(grid, "Verhandlungsgeschick"));
            Assert.False(Enter(grid, "Trainerstufe", "16"));

            // Speichern keeps the old file as .bak; Speichern unter moves on to the new file.
            view.Editor.File.Save(null, true);
            Assert.False(view.Editor.File.IsModified);
            Assert.True(File.Exists(path + ".bak"));
            Assert.True(Enter(grid, "Alter", "44"));
            string other = Path.Combine(folder, "neu.gld");
            view.Editor.File.Save(other, false);
            Assert.Equal(other, view.Editor.File.Path);

            view.ShowSaveGame(SaveGameEditor.Open(other));
            Assert.Equal(new[] { "Hansen", "Uwe" }, Labels(view.Tree.Nodes[1].Nodes));
            Assert.Equal(44, view.Editor.Coaches[1].Age);
            Assert.Equal(new[] { "Adler Aachen", "Zebra Zwönitz" }, Labels(view.Tree.Nodes[3].Nodes));
            Assert.Equal("Jürgen Schäfer", view.Editor.Player(1).ToString());
            Assert.Equal(1500, ((SaveGameClub)view.Tree.Nodes[3].Nodes[1].Tag).Capacity);
            Assert.Equal(0, SaveGameEditor.Open(path).Coaches[1].Age);
        }
    }

    /// <summary>The trainer as Program starts it; its message box records the caption and gives the answer of the moment.</summary>
    private static Trainer Start(List<string> asked, Func<DialogResult> answer)
    {
        var trainer = new Trainer();
        trainer.ShowMessage = (text, caption, buttons, icon) => { asked.Add(caption); return answer(); };
        // The save-game screen gets its window as on a shown trainer, where its tree selects into the grid.
        IntPtr handle = trainer.SaveGameView.Handle;
        return trainer;
    }

    private static string Title(Trainer trainer) => trainer.Text.Substring(trainer.Text.IndexOf(" :: ") + 4);

    /// <summary>An edit of the first manager in the grid of the trainer's save-game screen, as a user makes it.</summary>
    private static void Edit(Trainer trainer, string lastname)
    {
        TreeView tree = trainer.SaveGameView.Tree;
        tree.SelectedNode = tree.Nodes[1].Nodes[0];
        Assert.True(Enter(Grid(trainer.SaveGameView), "Nachname", lastname));
    }

    /// <summary>Schließen in the hidden Spielstand menu.</summary>
    private static void CloseSaveGame(Trainer trainer) =>
        ((ToolStripMenuItem)trainer.MainMenuStrip.Items["spielstandToolStripMenuItem"]).DropDownItems["spielstandSchliessenToolStripMenuItem"].PerformClick();

    /// <summary>The window is asked to close, as Form.Close asks its FormClosing handlers; returns whether it stays open.</summary>
    private static bool Closing(Trainer trainer, bool cancelled = false)
    {
        var e = new FormClosingEventArgs(CloseReason.UserClosing, cancelled);
        typeof(Form).GetMethod("OnFormClosing", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(trainer, new object[] { e });
        return e.Cancel;
    }

    [Fact]
    public void TrainerOpensASaveGameKeepsItOverADamagedOneMarksAnEditAndSaves()
    {
        var asked = new List<string>();
        using (Trainer trainer = Start(asked, () => DialogResult.OK))
        {
            Assert.True(trainer.OpenSaveGame(path));
            Assert.Equal("Spielstand liga.gld", Title(trainer));
            Assert.Equal(new Control[] { trainer.SaveGameView }, trainer.SaveGameView.Parent.Controls.Cast<Control>());

            // A damaged or missing file is refused with a message; the loaded one stays.
            byte[] original = File.ReadAllBytes(path);
            string damaged = Path.Combine(folder, "kaputt.gld");
            File.WriteAllBytes(damaged, original.Take(original.Length - 1).ToArray());
            Assert.False(trainer.OpenSaveGame(damaged));
            Assert.False(trainer.OpenSaveGame(Path.Combine(folder, "fehlt.gld")));
            Assert.Equal(new[] { "Spielstand öffnen", "Spielstand öffnen" }, asked);
            Assert.Equal(path, trainer.SaveGameView.Editor.File.Path);
            Assert.Equal("Spielstand liga.gld", Title(trainer));

            Edit(trainer, "Schäfer");
            Assert.Equal("Spielstand liga.gld *", Title(trainer));

            // Speichern keeps the old file as .bak and clears the mark.
            Assert.True(trainer.SaveSaveGame(null));
            Assert.Equal("Spielstand liga.gld", Title(trainer));
            Assert.Equal(original, File.ReadAllBytes(path + ".bak"));
            Assert.Equal("Schäfer", SaveGameEditor.Open(path).Coaches[0].Lastname);
        }
    }

    [Fact]
    public void TrainerSavesUnderAnotherNameAndAsksBeforeDroppingAnEdit()
    {
        var asked = new List<string>();
        DialogResult answer = DialogResult.Cancel;
        byte[] original = File.ReadAllBytes(path);
        string other = Path.Combine(folder, "neu.gld");
        using (Trainer trainer = Start(asked, () => answer))
        {
            // Unchanged, Schließen asks nothing.
            trainer.OpenSaveGame(path);
            CloseSaveGame(trainer);
            Assert.Null(trainer.SaveGameView.Editor);
            Assert.Equal("Eigene Mannschaft", Title(trainer));

            // Speichern unter moves on to the new file and leaves the old one and its .bak alone.
            trainer.OpenSaveGame(path);
            Edit(trainer, "Schäfer");
            Assert.True(trainer.SaveSaveGame(other));
            Assert.Equal(other, trainer.SaveGameView.Editor.File.Path);
            Assert.Equal("Spielstand neu.gld", Title(trainer));
            Assert.Equal(original, File.ReadAllBytes(path));
            Assert.False(File.Exists(path + ".bak") || File.Exists(other + ".bak"));
            Assert.Empty(asked);

            // Cancel keeps the edit, through Schließen and through closing the window, which
            // stays and keeps watching for the game.
            Edit(trainer, "Meier");
            CloseSaveGame(trainer);
            Assert.True(Closing(trainer));
            Assert.False(trainer.ShutDown);
            Assert.Equal("Spielstand neu.gld *", Title(trainer));
            // A close another handler cancelled is not asked about.
            Assert.True(Closing(trainer, true));
            Assert.Equal(new[] { "Spielstand", "Spielstand" }, asked);

            // Yes with a save that fails keeps it, too.
            answer = DialogResult.Yes;
            Directory.CreateDirectory(other + ".tmp");
            Assert.True(Closing(trainer));
            Assert.Equal(new[] { "Spielstand", "Spielstand speichern" }, asked.Skip(2));
            Assert.Equal("Spielstand neu.gld *", Title(trainer));
            Directory.Delete(other + ".tmp");

            // No drops the edit.
            answer = DialogResult.No;
            CloseSaveGame(trainer);
            Assert.Null(trainer.SaveGameView.Editor);
            Assert.Equal("Schäfer", SaveGameEditor.Open(other).Coaches[0].Lastname);

            // Yes saves, and the window may close.
            answer = DialogResult.Yes;
            trainer.OpenSaveGame(other);
            Edit(trainer, "Meier");
            Assert.False(Closing(trainer));
            Assert.Equal("Meier", SaveGameEditor.Open(other).Coaches[0].Lastname);
            Assert.Equal(6, asked.Count);
        }
    }
}
