/*
 * Runs the highscore editor on a private temp folder. The constructor writes every list file and
 * the season record file, HighscoreFiles.Load reads them, and HighscoreView shows them in a grid
 * that is typed into like a user would. Save or the Speichern button writes the edits back, and a
 * fresh Load checks them. The other tests cover rejected input, failed saves reported through
 * SaveFailed, folders that are not game folders or hold a file of the wrong length, and
 * Trainer.OpenHighscores. xUnit makes a new instance per test, so each test gets its own folder,
 * and Dispose removes it.
 */
extern alias ObmeLia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ObmeLia::ObmeLia.Model;
using ObmeLia::ObmeLia.View;
using Xunit;
using Trainer = ObmeLia::ObmeLia.Trainer;

public class HighscoreTests : IDisposable
{
    /// <summary>
    /// Latin-1 puts each umlaut in a single byte, so "Jürgen" and "Müller" take six bytes each in
    /// their fixed fields.
    /// </summary>
    private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
    /// <summary>
    /// A fresh GUID per instance keeps the folders of different tests apart in the shared temp
    /// directory.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "highscores-" + Guid.NewGuid().ToString("N"));

    public HighscoreTests()
    {
        // A game folder as the game leaves it: every list with one filled place, the records empty
        // but for the first, and a byte outside every field that must survive a save.
        Directory.CreateDirectory(folder);
        for (int list = 0; list < HighscoreFiles.ListFiles.Length; list++)
        {
            // Each list file is EntriesPerList entries of EntrySize bytes. Only entry 0 is filled;
            // every other entry stays zero.
            byte[] content = new byte[HighscoreFiles.EntriesPerList * HighscoreFiles.EntrySize];
            Latin1.GetBytes("Jürgen").CopyTo(content, HighscoreFiles.FirstnameOffset);
            Latin1.GetBytes("Müller").CopyTo(content, HighscoreFiles.LastnameOffset);
            // Years depends on the list, so the grid shows which list is open. List 0 gets 3,
            // which appears under Jahre. The last list gets 4, which appears under Alter.
            BitConverter.GetBytes((ushort)(3 + list)).CopyTo(content, HighscoreFiles.YearsOffset);
            BitConverter.GetBytes((ushort)2).CopyTo(content, HighscoreFiles.SeasonsOffset);
            BitConverter.GetBytes(1234567).CopyTo(content, HighscoreFiles.PointsOffset);
            content[HighscoreFiles.LevelOffset] = 9;
            Latin1.GetBytes("01.07.2001").CopyTo(content, HighscoreFiles.DateOffset);
            // The final byte lies outside every field. The check after saving expects it to
            // survive unchanged.
            content[content.Length - 1] = 0x5A;
            File.WriteAllBytes(Path.Combine(folder, HighscoreFiles.ListFiles[list]), content);
        }
        // The record file is exactly Count * Size bytes, with only the first four bytes set (88).
        // A wrong length makes Load throw, as OnlyAGameFolderWithWholeFilesIsLoaded shows.
        byte[] records = new byte[SeasonRecord.Count * SeasonRecord.Size];
        BitConverter.GetBytes(88).CopyTo(records, 0);
        File.WriteAllBytes(Path.Combine(folder, HighscoreFiles.SeasonRecordFile), records);
    }

    public void Dispose()
    {
        // Some tests delete the folder themselves, so it is removed only if it still exists.
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
    }

    /// <summary>
    /// Looked up by Name among the view's direct children only.
    /// </summary>
    private static DataGridView Grid(HighscoreView view) => (DataGridView)view.Controls["HighscoreGrid"];

    private static ListBox Lists(HighscoreView view) => (ListBox)view.Controls["HighscoreLists"];

    /// <summary>Types into a cell as a user would: select it, edit, leave it.</summary>
    private static void Type(DataGridView grid, int row, string header, string text)
    {
        // Columns are matched by header text. Single throws if a header is missing or appears
        // twice.
        grid.CurrentCell = grid.Rows[row].Cells[grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == header).Index];
        // BeginEdit returns false for a read-only cell, so typing into a locked cell fails the
        // test here.
        Assert.True(grid.BeginEdit(true));
        grid.EditingControl.Text = text;
        // EndEdit commits the text, which runs the view's parsing. A rejected value leaves the
        // cell's old value.
        grid.EndEdit();
    }

    private static object Cell(DataGridView grid, int row, string header) =>
        grid.Rows[row].Cells[grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == header).Index].Value;

    /// <summary>
    /// The view goes into a shown Form before the files are loaded, so the grid exists as a window
    /// and can enter edit mode. Callers dispose that form through FindForm.
    /// </summary>
    private static HighscoreView Shown(HighscoreFiles files)
    {
        var form = new Form();
        var view = new HighscoreView();
        form.Controls.Add(view);
        form.Show();
        view.ShowFiles(files);
        return view;
    }

    [Fact]
    public void HighscoresAreLoadedEditedAndSaved()
    {
        Assert.True(HighscoreFiles.IsGameFolder(folder));
        HighscoreView view = Shown(HighscoreFiles.Load(folder));
        try
        {
            DataGridView grid = Grid(view);
            // The last list opens first, with its own columns.
            Assert.Equal(HighscoreFiles.ListNames.Concat(new[] { "Saisonrekorde" }), Lists(view).Items.Cast<string>());
            // The selected index is the last list's, one below the count of list names.
            Assert.Equal(HighscoreFiles.ListNames.Length - 1, Lists(view).SelectedIndex);
            Assert.Equal(new[] { "Platz", "Vorname", "Nachname", "Alter", "Saisons", "Punkte", "Level", "Datum" },
                grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            Assert.Equal(HighscoreFiles.EntriesPerList, grid.Rows.Count);
            // The values keep the field types: ushort for Alter and Saisons, int for Punkte, byte
            // for Level. Place starts at 1.
            Assert.Equal(new object[] { 1, "Jürgen", "Müller", (ushort)4, (ushort)2, 1234567, (byte)9, "01.07.2001" },
                grid.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
            // The Platz column cannot be edited, so rows are reordered only by their values.
            Assert.True(grid.Columns[0].ReadOnly);
            Type(grid, 0, "Punkte", "2000000");
            Type(grid, 1, "Nachname", "Schäfer");

            // Switching lists rebuilds the columns. The edits made to the last list are kept in
            // memory and saved later along with everything else.
            Lists(view).SelectedIndex = 0;
            Assert.Equal(new[] { "Platz", "Vorname", "Nachname", "Jahre", "Punkte", "Level", "Datum" },
                grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            Assert.Equal((ushort)3, Cell(grid, 0, "Jahre"));
            Type(grid, 0, "Jahre", "12");

            // The index one past the last list name selects Saisonrekorde.
            Lists(view).SelectedIndex = HighscoreFiles.ListNames.Length;
            Assert.Equal(new[] { "Rekord", "Wert", "Gegentore/Spiele", "Manager", "Datum" },
                grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            Assert.Equal(new object[] { "Meiste Punkte", 88 }, new[] { Cell(grid, 0, "Rekord"), Cell(grid, 0, "Wert") });
            // Only records with a second value let it be edited.
            Assert.Equal(new[] { true, false, false }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].ReadOnly));
            // Row 2 has an editable second value, so all three of its fields can be set.
            Type(grid, 2, "Gegentore/Spiele", "1");
            Type(grid, 2, "Manager", "Jürgen Müller");
            Type(grid, 2, "Wert", "9");

            // Speichern writes every file; the next load shows the edits.
            ((Button)view.Controls["SaveButton"]).PerformClick();
            // A fresh Load reads the files from disk, not the view's copy.
            HighscoreFiles saved = HighscoreFiles.Load(folder);
            // Entries(1) is the last list, which was edited first. Entries(0) is the list whose
            // Jahre was set to 12.
            Assert.Equal(2000000, saved.Entries(1)[0].Points);
            Assert.Equal("Schäfer", saved.Entries(1)[1].Lastname);
            Assert.Equal(12, saved.Entries(0)[0].Years);
            Assert.Equal(new object[] { 9, 1, "Jürgen Müller" },
                new object[] { saved.SeasonRecords()[2].Value, saved.SeasonRecords()[2].SecondValue, saved.SeasonRecords()[2].Manager });
            // The 0x5A byte that lies outside every field is still the final byte after the save.
            Assert.Equal(0x5A, File.ReadAllBytes(Path.Combine(folder, HighscoreFiles.ListFiles[0])).Last());
        }
        finally
        {
            // Disposing the host form also disposes the view it contains.
            view.FindForm().Dispose();
        }
    }

    [Fact]
    public void BadInputIsDroppedAndAFailedSaveIsReported()
    {
        HighscoreView view = Shown(HighscoreFiles.Load(folder));
        try
        {
            DataGridView grid = Grid(view);
            // Text in a number cell, a number past the type, a name too long for its field.
            Type(grid, 0, "Punkte", "viele");
            // 300 is beyond the byte range of Level, so the cell keeps 9.
            Type(grid, 0, "Level", "300");
            Type(grid, 0, "Vorname", "Maximilian");
            // All three bad entries were dropped, and the cells hold what was loaded.
            Assert.Equal(new object[] { 1234567, (byte)9, "Jürgen" },
                new[] { Cell(grid, 0, "Punkte"), Cell(grid, 0, "Level"), Cell(grid, 0, "Vorname") });

            string reported = null;
            // SaveFailed is replaced so the message is captured rather than shown to the user.
            view.SaveFailed = message => reported = message;
            // With the folder gone, Save cannot write and returns false. Dispose later finds no
            // folder and skips the delete.
            Directory.Delete(folder, true);
            Assert.False(view.Save());
            Assert.NotNull(reported);

            // Showing no files disables the view and empties the grid.
            view.ShowFiles(null);
            Assert.False(view.Enabled);
            Assert.Equal(0, grid.Rows.Count);
        }
        finally
        {
            view.FindForm().Dispose();
        }
    }

    [Fact]
    public void OnlyAGameFolderWithWholeFilesIsLoaded()
    {
        // The empty folder sits inside the test folder, so Dispose removes it too.
        string empty = Path.Combine(folder, "leer");
        Directory.CreateDirectory(empty);
        Assert.False(HighscoreFiles.IsGameFolder(null));
        Assert.False(HighscoreFiles.IsGameFolder(empty));
        // IsGameFolder answers false for such folders, while Load throws ArgumentException for
        // them and for null.
        Assert.Throws<ArgumentException>(() => HighscoreFiles.Load(empty));
        Assert.Throws<ArgumentException>(() => HighscoreFiles.Load(null));

        // One extra byte makes the record file longer than Count * Size. The folder still reaches
        // Load, which throws IOException.
        File.AppendAllText(Path.Combine(folder, HighscoreFiles.SeasonRecordFile), "x");
        Assert.Throws<IOException>(() => HighscoreFiles.Load(folder));
    }

    [Fact]
    public void TrainerShowsTheHighscoresOfAGameFolderAndRefusesAnyOther()
    {
        var asked = new List<string>();
        using (var trainer = new Trainer())
        {
            // ShowMessage is replaced so that no dialog blocks the test. Each call records its
            // caption and answers OK.
            trainer.ShowMessage = (text, caption, buttons, icon) => { asked.Add(caption); return DialogResult.OK; };
            // "leer" is not created in this test, so the folder is refused and the view is not
            // placed in any parent.
            Assert.False(trainer.OpenHighscores(Path.Combine(folder, "leer")));
            Assert.Null(trainer.HighscoreView.Parent);

            Assert.True(trainer.OpenHighscores(folder));
            Assert.EndsWith(" :: Highscores", trainer.Text);
            // After opening, the highscore view is the only control of its container.
            Assert.Same(trainer.HighscoreView, trainer.HighscoreView.Parent.Controls.Cast<Control>().Single());
            HighscoreFiles loaded = trainer.HighscoreView.Files;
            Assert.Equal(1234567, loaded.Entries(1)[0].Points);

            // A damaged file is refused and the loaded lists stay; a failed save is reported through the trainer.
            File.AppendAllText(Path.Combine(folder, HighscoreFiles.SeasonRecordFile), "x");
            // The damaged file is refused with a second "Highscores" message, and the lists loaded
            // before stay in place.
            Assert.False(trainer.OpenHighscores(folder));
            Assert.Same(loaded, trainer.HighscoreView.Files);
            Directory.Delete(folder, true);
            Assert.False(trainer.HighscoreView.Save());
            // The first two captions come from the two refused folders. The third comes from the
            // failed save.
            Assert.Equal(new[] { "Highscores", "Highscores", "Highscores speichern" }, asked);
        }
    }
}
