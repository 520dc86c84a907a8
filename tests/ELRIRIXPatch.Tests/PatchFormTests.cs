/*
 * Drives the patch window as a user would. Each test builds a temporary game folder, opens a
 * PatchForm on it through Open, ticks tiles and clicks Übernehmen through Apply, then compares
 * status texts and file bytes. Open routes every message text into Messages and answers every
 * question with No. Apply pumps the message loop until Busy clears, so the checks after it see the
 * finished writes. Snapshot and SameFiles compare whole folders byte for byte. Packed and Shipped
 * build a packed folder whose proxy DLL carries a chosen version word and flag word right after
 * its marker.
 */
extern alias ELRIRIXPatch;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ELRIRIXPatch::ELRIRIXPatch;
using Xunit;

/// <summary>
/// The jobs as the user does them: start the window on a folder, tick, Übernehmen, and check
/// the files.
/// </summary>
[Collection("Form")]
public class PatchFormTests {
    /// <summary>
    /// Holds each text the form showed through ShowMessage, in order, across every form this test
    /// instance opens; several tests assert it is still empty at the end.
    /// </summary>
    internal readonly List<string> Messages = new List<string>();

    /// <summary>
    /// A static constructor runs before this class first uses Theme, so every form opened here
    /// reads and saves its theme under the test key.
    /// </summary>
    static PatchFormTests() {
        // The theme choice of the tests stays out of the user's settings.
        Theme.SettingsKey = @"HKEY_CURRENT_USER\Software\ELRIRIX-Patch-Tests";
    }

    /// <summary>
    /// The candidates are the given folder, the temp directory as the program folder, and the
    /// registry lookup. The lookup yields null unless a test passes one, so usually only the given
    /// folder can be listed.
    /// </summary>
    internal PatchForm Open(string folder, Func<string> registry = null) {
        var form = new PatchForm(GameInstall.CandidateFolders(folder, Path.GetTempPath(), registry ?? (() => null))) { MinimumBusyTime = 0 };
        // Answering No declines every question, such as the restart as administrator, until a test
        // swaps in its own handler as the Gog test does.
        form.ShowMessage = (text, buttons) => { Messages.Add(text); return DialogResult.No; };
        // StartShowsTheStateOfTheFolder reads the status label right after this returns, so the
        // folder's state must already be shown once Show is done.
        form.Show();
        return form;
    }

    /// <summary>
    /// Searches the whole control tree. Single throws when the name is missing or found twice, so a
    /// renamed control fails the test at once.
    /// </summary>
    internal static T Get<T>(Control form, string name) where T : Control {
        return (T) form.Controls.Find(name, true).Single();
    }

    /// <summary>
    /// Tiles are named after the patch's class plus Input; for example, a SquadLimit patch's tile
    /// is SquadLimitInput.
    /// </summary>
    internal static PatchTile Tile(PatchForm form, Patch patch) {
        return Get<PatchTile>(form, patch.GetType().Name + "Input");
    }

    /// <summary>Ticks exactly the given patches, clicks Übernehmen and waits for the reload.</summary>
    internal static void Apply(PatchForm form, params Patch[] on) {
        // Sets every tile, not just the listed ones, so unlisted patches get unticked; Apply(form)
        // with no patches therefore asks to switch everything off.
        foreach (Patch patch in Patch.All) Tile(form, patch).Checked = on.Contains(patch);
        Get<Button>(form, "ApplyButton").PerformClick();
        // One DoEvents lets the click's work start. Polling every 5 ms while still pumping keeps
        // the UI thread alive until Busy is false, so files and tiles are final on return.
        Application.DoEvents();
        while (form.Busy) { Thread.Sleep(5); Application.DoEvents(); }
    }

    /// <summary>Reads the folder again, as choosing it with Durchsuchen does.</summary>
    internal static void Reload(PatchForm form) {
        // The dialog hook returns its start folder, so Durchsuchen picks the current folder again
        // and rereads it after a test changed files on disk.
        form.BrowseFolder = start => start;
        Get<Button>(form, "BrowseButton").PerformClick();
    }

    static string Status(PatchForm form) { return Get<Label>(form, "StatusLabel").Text; }

    static Dictionary<string, byte[]> Snapshot(string folder) {
        // Keys are full paths and values the whole contents as read at call time, so a later
        // change to a file does not alter the snapshot.
        return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.ReadAllBytes);
    }

    static void SameFiles(Dictionary<string, byte[]> before, string folder) {
        Dictionary<string, byte[]> now = Snapshot(folder);
        // Sorting both path lists makes the check independent of enumeration order; a file added
        // or deleted since the snapshot fails here.
        Assert.Equal(before.Keys.OrderBy(k => k), now.Keys.OrderBy(k => k));
        // The path is the failure message, so a changed file is named in the output.
        foreach (var file in before) Assert.True(file.Value.SequenceEqual(now[file.Key]), file.Key);
    }

    internal static string Packed(byte[] dll) {
        // Passing null writes no proxy DLL, which gives the case of a packed folder without one.
        string folder = GameFolder.Temp(packed: true);
        if (dll != null) File.WriteAllBytes(Path.Combine(folder, GameInstall.ProxyDll), dll);
        return folder;
    }

    /// <summary>
    /// Copies the shipped DLL and overwrites the two 32-bit words after the first marker match: the
    /// version, then the flags 4 bytes later. For example, Shipped(DllVersion + 1, squad.Flag)
    /// yields a DLL of another version with SquadLimit's flag set.
    /// </summary>
    internal static byte[] Shipped(uint version, uint flags = 0) {
        byte[] dll = File.ReadAllBytes(GameInstall.ShippedDll);
        int at = (int) Patch.FindAll(dll, Patch.Exact(GameInstall.DllMarker))[0] + GameInstall.DllMarker.Length;
        BitConverter.GetBytes(version).CopyTo(dll, at);
        BitConverter.GetBytes(flags).CopyTo(dll, at + 4);
        return dll;
    }

    [Fact]
    public void StartShowsTheStateOfTheFolder() {
        // A fresh directory with a random name under temp holds no files, so no game can be found
        // in it.
        string empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        string own = "run.exe ist gepackt: Die Patches wirken über die msvfw32.dll ab dem Spielstart.";
        // Each pair is a start folder and its expected status. A DLL of the current version and a
        // packed folder with no DLL share one text; a DLL of another version is to be replaced; 64
        // zero bytes are a DLL not made by this program.
        var cases = new[] {
            Tuple.Create((string) null, "Kein Spielordner gefunden."),
            Tuple.Create(empty, "Kein bekanntes Anstoss 2 Gold in diesem Ordner."),
            Tuple.Create(GameFolder.Temp(), "run.exe wird direkt gepatcht."),
            Tuple.Create(Packed(Shipped(GameInstall.DllVersion)), own),
            Tuple.Create(Packed(null), own),
            Tuple.Create(Packed(Shipped(GameInstall.DllVersion + 1)), "run.exe ist gepackt. Die msvfw32.dll im Ordner stammt von einer anderen Version von ELRIRIX-Patch; „Übernehmen“ ersetzt sie."),
            Tuple.Create(Packed(new byte[64]), "run.exe ist gepackt, aber die msvfw32.dll im Ordner gehört nicht zu ELRIRIX-Patch.")
        };
        // Each form is disposed before the next case opens its own.
        foreach (var start in cases)
            using (PatchForm form = Open(start.Item1)) Assert.Equal(start.Item2, Status(form));
    }

    [Fact]
    public void CandidatesAreTheArgumentThenGameFoldersOfProgramAndRegistry() {
        string game = GameFolder.Temp(), other = GameFolder.Temp(), empty = Path.GetTempPath();
        // The argument stays first even though it holds no game, with its trailing slash trimmed.
        // The program folder given as game + "/" comes back as game, and the registry folder
        // follows.
        Assert.Equal(new[] { empty.TrimEnd('/'), game, other },
            GameInstall.CandidateFolders(empty, game + "/", () => other));
        // Each folder once; a program folder without the game is left out.
        Assert.Equal(new[] { game }, GameInstall.CandidateFolders(game, empty, () => game + "/../" + Path.GetFileName(game)));
        // With no argument and neither other source holding a game, nothing is listed.
        Assert.Empty(GameInstall.CandidateFolders(null, empty, () => null));
    }

    [Fact]
    public void BrowseAddsAFolderOrSelectsItWhenListed() {
        string first = GameFolder.Temp(), second = GameFolder.Temp(packed: true);
        using (PatchForm form = Open(first)) {
            var list = Get<ComboBox>(form, "FolderInput");
            form.BrowseFolder = start => second;
            Get<Button>(form, "BrowseButton").PerformClick();
            // A folder not yet listed is appended after the start folder and loaded.
            Assert.Equal(new[] { first, second }, list.Items.Cast<string>());
            Assert.Equal(second, form.Install.Folder);
            Assert.Contains("gepackt", Status(form));
            // Choosing a folder already listed selects that entry instead of adding a duplicate,
            // which is why the count stays at 2.
            form.BrowseFolder = start => first;
            Get<Button>(form, "BrowseButton").PerformClick();
            Assert.Equal(2, list.Items.Count);
            Assert.Equal(first, list.SelectedItem);
            Assert.Equal(first, form.Install.Folder);
            // A null result, as from a cancelled dialog, leaves the selection and the loaded
            // folder as they were.
            form.BrowseFolder = start => null;
            Get<Button>(form, "BrowseButton").PerformClick();
            Assert.Equal(first, list.SelectedItem);
        }
    }

    [Fact]
    public void EachCodePatchAppliesAndReverts() {
        string folder = GameFolder.Temp();
        string exe = Path.Combine(folder, "run.exe");
        byte[] original = File.ReadAllBytes(exe);
        using (PatchForm form = Open(folder)) {
            // FilePatch instances are left out; each remaining patch is expected to change run.exe
            // itself, as the byte checks below require.
            foreach (Patch patch in Patch.All.Where(p => !(p is FilePatch))) {
                Assert.True(Tile(form, patch).Enabled, patch.Title);
                Apply(form, patch);
                Assert.True(form.Install.IsApplied(patch), patch.Title);
                Assert.True(Tile(form, patch).Checked);
                // Exactly one patch of all reads as applied, so one patch's bytes don't make
                // another look switched on.
                Assert.Single(Patch.All, p => form.Install.IsApplied(p));
                Assert.False(original.SequenceEqual(File.ReadAllBytes(exe)));
                // Unticking everything must give back run.exe byte for byte, not just a state that
                // reads as off.
                Apply(form);
                Assert.False(form.Install.IsApplied(patch));
                Assert.Equal(original, File.ReadAllBytes(exe));
            }
            // The label shows the done text after the last revert, and no round raised any
            // message.
            Assert.Equal("Änderungen übernommen.", Get<Label>(form, "ProgressLabel").Text);
            Assert.Empty(Messages);
        }
    }

    [Fact]
    public void EachTextPatchAppliesAndRevertsInAllItsFiles() {
        string folder = GameFolder.Temp();
        // Taken before the form opens, so every revert below must return the folder to exactly
        // this state.
        var before = Snapshot(folder);
        var texts = Patch.All.OfType<TextPatch>().ToArray();
        using (PatchForm form = Open(folder)) {
            foreach (TextPatch patch in texts) {
                Apply(form, patch);
                Assert.True(form.Install.IsApplied(patch), patch.Title);
                // Checks the texts in the resource library and in the event and tips files.
                Resources.AssertOn(folder, patch);
                Apply(form);
                SameFiles(before, folder);
            }
            // All text patches at once must also apply together and then revert to the same
            // snapshot.
            Apply(form, texts);
            Assert.All(texts, p => Assert.True(form.Install.IsApplied(p), p.Title));
            Apply(form);
            SameFiles(before, folder);
            Assert.Empty(Messages);
        }
    }

    [Fact]
    public void GogPatchesApplyAndRevert() {
        string folder = GameFolder.Temp();
        string resdll = Path.Combine(folder, DialogStyles.Dll), backup = Path.Combine(folder, DialogStyles.Backup);
        byte[] plain = File.ReadAllBytes(resdll);
        string gog = DialogStyles.Gog, result = DialogStyles.Result;
        // The stand-in's hashes take the place of the GOG RESDLL.dll's.
        DialogStyles.Gog = GameFiles.Sha256(plain);
        // Result becomes the hash of what Restore makes from this folder's library, so the check
        // after restoring passes here.
        DialogStyles.Result = GameFiles.Sha256(DialogStyles.Restore(plain));
        // The finally block puts both static hashes back so later tests see the real values.
        try {
            var before = Snapshot(folder);
            // The order follows Patch.All; gogPatches[2] is the patch checked below against the
            // RESDLL.dll backup.
            Patch[] gogPatches = Patch.All.Where(p => p.Group == PatchGroup.Gog).ToArray();
            Patch currency = Patch.All.OfType<Currency>().Single();
            using (PatchForm form = Open(folder)) {
                foreach (Patch patch in gogPatches) {
                    // Each Gog patch is applied together with Currency and then switched off
                    // alone, so turning one patch off must leave Currency applied.
                    Apply(form, patch, currency);
                    Assert.True(form.Install.IsApplied(patch) && form.Install.IsApplied(currency), patch.Title);
                    Apply(form, currency);
                    Assert.False(form.Install.IsApplied(patch));
                    Assert.True(form.Install.IsApplied(currency), patch.Title);
                }
                Apply(form, gogPatches);
                // The backup keeps the original bytes and the library holds Restore's output.
                Assert.Equal(plain, File.ReadAllBytes(backup));
                Assert.Equal(DialogStyles.Restore(plain), File.ReadAllBytes(resdll));
                // The clipping bytes must occur twice in ddraw.dll and the window bytes once in
                // run.exe.
                Assert.Equal(2, Patch.FindAll(File.ReadAllBytes(Path.Combine(folder, "ddraw.dll")), Patch.Exact(WrapperClipping.Patched)).Count);
                Assert.Single(Patch.FindAll(File.ReadAllBytes(Path.Combine(folder, "run.exe")), Patch.Exact(AnimationEdge.WindowPatched)));
                Apply(form);
                SameFiles(before, folder);

                // A backup that is not the original: applied, but not to be switched off.
                File.WriteAllBytes(backup, new byte[1]);
                // With the library restored but the backup altered, the patch reads as applied and
                // its tile is disabled.
                File.WriteAllBytes(resdll, DialogStyles.Restore(plain));
                Reload(form);
                Assert.True(form.Install.IsApplied(gogPatches[2]));
                Assert.False(Tile(form, gogPatches[2]).Enabled);

                // A result that is not the expected one is refused, and the files stay.
                File.WriteAllBytes(resdll, plain);
                // The backup is gone and the library is plain again. Result is now the hash of
                // other bytes, so applying is refused with one message and the folder matches the
                // snapshot.
                File.Delete(backup);
                DialogStyles.Result = GameFiles.Sha256(plain.Reverse().ToArray());
                Reload(form);
                Apply(form, gogPatches[2]);
                Assert.Equal("RESDLL.dll: Das Ergebnis ist nicht wie erwartet, die Dialoge bleiben unverändert.", Messages.Single());
                SameFiles(before, folder);

                // Without write access, the program offers a restart as administrator on the folder.
                Directory.CreateDirectory(backup);
                DialogStyles.Result = GameFiles.Sha256(DialogStyles.Restore(plain));
                string restarted = null;
                // The hook records the folder instead of restarting, and answering Yes accepts the
                // offer.
                form.RestartElevated = start => restarted = start;
                form.ShowMessage = (text, buttons) => { Messages.Add(text); return DialogResult.Yes; };
                Apply(form, gogPatches[2]);
                Assert.Equal("Für diesen Ordner fehlen die Schreibrechte. Als Administrator neu starten?", Messages.Last());
                Assert.Equal(folder, restarted);
                // Accepting the restart closes the form.
                Assert.True(form.IsDisposed);
            }
        }
        finally {
            DialogStyles.Gog = gog;
            DialogStyles.Result = result;
        }
    }

    [Fact]
    public void PackedGameGetsTheDllWithTheFlagsOfTheTickedPatches() {
        Patch squad = Patch.All.OfType<SquadLimit>().Single(), cup = Patch.All.OfType<CupDraw>().Single();
        // Starts from a DLL of another version, so the first Apply must also replace it.
        string folder = Packed(Shipped(GameInstall.DllVersion + 1));
        string dll = Path.Combine(folder, GameInstall.ProxyDll);
        using (PatchForm form = Open(folder)) {
            // Even a DLL of another version counts as this program's, so every flagged tile is
            // enabled; AnimationEdge cannot be ticked in a packed folder.
            Assert.All(Patch.All.Where(p => p.Flag != 0), p => Assert.True(Tile(form, p).Enabled));
            Assert.False(Tile(form, Patch.All.OfType<AnimationEdge>().Single()).Enabled);
            Apply(form, squad, cup);
            // The written DLL carries the current version and the OR of both flags; flags 1 and 4,
            // for example, would be stored as 5.
            Assert.Equal(new uint[] { GameInstall.DllVersion, squad.Flag | cup.Flag }, Fields(File.ReadAllBytes(dll)));
            Assert.False(form.Install.DllOutdated);
            Assert.True(form.Install.IsApplied(squad) && form.Install.IsApplied(cup));
            // With the DLL of another version, Übernehmen replaces it even with nothing pending.
            File.WriteAllBytes(dll, Shipped(GameInstall.DllVersion + 1, squad.Flag));
            Reload(form);
            Assert.True(form.Install.DllOutdated);
            // Übernehmen is enabled although the ticks match the DLL's flags, because only the
            // version differs.
            Assert.True(Get<Button>(form, "ApplyButton").Enabled);
            Apply(form, squad);
            Assert.Equal(new uint[] { GameInstall.DllVersion, squad.Flag }, Fields(File.ReadAllBytes(dll)));
            // Unticking every flagged patch deletes the DLL instead of writing one with flags 0.
            Apply(form);
            Assert.False(File.Exists(dll));
        }
        // A foreign DLL is neither used nor touched.
        folder = Packed(new byte[64]);
        using (PatchForm form = Open(folder)) {
            // Every flagged tile is disabled, and applying Currency still leaves the DLL's 64
            // bytes as they were.
            Assert.All(Patch.All.Where(p => p.Flag != 0), p => Assert.False(Tile(form, p).Enabled));
            Apply(form, Patch.All.OfType<Currency>().Single());
            Assert.Equal(new byte[64], File.ReadAllBytes(Path.Combine(folder, GameInstall.ProxyDll)));
        }
    }

    [Fact]
    public void ApplyWaitsForTheGameToEnd() {
        string folder = GameFolder.Temp();
        // The file is named run so that a process of the game's name runs from the folder.
        string game = Path.Combine(folder, "run");
        // Copies the system sleep program, so starting it with 30 keeps that process alive for 30
        // seconds.
        File.Copy("/bin/sleep", game);
        using (PatchForm form = Open(folder))
        using (var running = System.Diagnostics.Process.Start(game, "30")) {
            // Gives the process time to start before Übernehmen is clicked.
            Thread.Sleep(200);
            // Killing the process in finally ends it even when Apply throws.
            try { Apply(form, Patch.All.First()); } finally { running.Kill(); }
            // The only message asks to end the game first, and the first patch stays off.
            Assert.Equal(new[] { "Bitte zuerst das Spiel beenden." }, Messages);
            Assert.False(form.Install.IsApplied(Patch.All.First()));
        }
    }

    /// <summary>
    /// Single requires exactly one marker in a DLL the form wrote; the version word and the flag
    /// word follow it.
    /// </summary>
    static uint[] Fields(byte[] dll) {
        int at = (int) Patch.FindAll(dll, Patch.Exact(GameInstall.DllMarker)).Single() + GameInstall.DllMarker.Length;
        return new[] { BitConverter.ToUInt32(dll, at), BitConverter.ToUInt32(dll, at + 4) };
    }

    [Fact]
    public void ThemesAndAboutDialogFollowTheChoice() {
        using (PatchForm form = Open(GameFolder.Temp())) {
            // ChooseTheme also stores the choice, which LoadChoice reads back from the test key.
            form.ChooseTheme(ThemeChoice.Dark);
            Assert.Same(Theme.Dark, form.Theme);
            Assert.Equal(ThemeChoice.Dark, Theme.LoadChoice());
            Assert.True(((ToolStripMenuItem) form.ThemeMenu.Items["DarkTheme"]).Checked);
            // The dialog takes its colours from the theme passed in, here the dark one.
            using (var about = new AboutDialog(form.Theme)) {
                about.Show(form);
                Assert.Equal(Theme.Dark.Page, about.BackColor);
                Assert.Equal("v" + AboutDialog.Version, Get<Label>(about, "VersionLabel").Text);
                Action<string> open = AboutDialog.Open;
                var shown = new List<string>();
                // Open throws, as a failing browser start would; OpenLink must pass the message to
                // ShowError instead of letting the exception escape.
                AboutDialog.Open = target => { throw new InvalidOperationException("kein Browser"); };
                AboutDialog.ShowError = (owner, text, caption) => shown.Add(text);
                // Restoring Open in finally keeps the static hook intact for other tests.
                try { about.OpenLink(AboutDialog.GithubUrl); } finally { AboutDialog.Open = open; }
                Assert.Equal(new[] { "kein Browser" }, shown);
            }
            form.ChooseTheme(ThemeChoice.Light);
            Assert.Same(Theme.Light, form.Theme);
            // Starting from index 0, cycling back wraps to the last group, and cycling forward
            // from there wraps to 0.
            form.Groups.Cycle(-1);
            Assert.Equal(form.Groups.Entries.Count - 1, form.Groups.Selected);
            form.Groups.Cycle(1);
            Assert.Equal(0, form.Groups.Selected);
        }
    }
}
