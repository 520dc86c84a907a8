/*
 * Tests the rules below the window directly on GameFiles, GameInstall and the text classes. It
 * covers how TextChange matches and replaces, how ResourceTexts keeps originals inside the library
 * and writes them back, when code patterns make a patch unswitchable, and how text files in
 * neither state and unknown keys are handled. Each test builds its own temporary game folder;
 * The<T> picks the one registered patch of a type.
 */
extern alias ELRIRIXPatch;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELRIRIXPatch::ELRIRIXPatch;
using Xunit;

/// <summary>The rules the code imposes on the pieces below the window.</summary>
[Collection("Form")]
public class RulesTests {
    /// <summary>
    /// Single throws if a type is registered twice or not at all.
    /// </summary>
    static T The<T>() { return Patch.All.OfType<T>().Single(); }

    [Fact]
    public void EventTextsCompareWholeWhileOtherTextsReplaceEveryOccurrence() {
        // An event change compares the whole text: with false only exactly "fertig." matches, and
        // the padded text does not.
        TextChange blanks = TextChange.Event(905, "fertig.", "fertig.   ");
        Assert.True(blanks.IsIn("fertig.", false));
        Assert.False(blanks.IsIn("fertig.   ", false));
        // Applying gives the same result from either state, and a text matching neither form comes
        // back unchanged.
        Assert.Equal("fertig.   ", blanks.Apply("fertig.", true));
        Assert.Equal("fertig.   ", blanks.Apply("fertig.   ", true));
        Assert.Equal("fertig.", blanks.Apply("fertig.   ", false));
        Assert.Equal("anders", blanks.Apply("anders", true));
        // A string change works on each occurrence. IsIn with true looks for the replacement,
        // which "5 DM" lacks.
        TextChange currency = TextChange.Strings(" DM", " €", 2162);
        Assert.True(currency.IsIn("5 DM oder 6 DM", false) && !currency.IsIn("5 DM", true));
        Assert.Equal("5 € oder 6 €", currency.Apply("5 DM oder 6 DM", true));
        Assert.Equal("5 DM oder 6 DM", currency.Apply("5 € oder 6 €", false));
    }

    [Fact]
    public void ResourceTextsKeepTheOriginalAndWriteItBackWhenNothingIsApplied() {
        string folder = GameFolder.Temp();
        byte[] plain = File.ReadAllBytes(Path.Combine(folder, TextPatch.ResourceFile));
        // With no applied keys and no stored originals, Write gives the plain library back byte
        // for byte.
        Assert.Equal(plain, ResourceTexts.Read(plain).Write(new string[0], new Dictionary<long, byte[]>()));
        var files = new GameFiles(folder, "run.exe");
        // Switching LeagueNames on records its key in the library and keeps string 1019's original
        // text.
        The<LeagueNames>().Switch(files, true);
        ResourceTexts texts = ResourceTexts.Read(files.Read(TextPatch.ResourceFile));
        Assert.Equal(new[] { "LeagueNames" }, texts.Applied);
        Assert.Equal("Bundesliga", texts.OriginalString(1019));
        // Reads the current string through the directory: id 1019 is block 64, index 11.
        Assert.Equal("1. Bundesliga", StringTable.Read(Resources.Current(File.ReadAllBytes(Path.Combine(folder, TextPatch.ResourceFile)), 6, 1019 / 16 + 1))[1019 % 16]);
        // PlainResources rebuilds the unpatched library from the originals stored in it.
        Assert.Equal(plain, TextPatch.PlainResources(files.Read(TextPatch.ResourceFile)));
        // Null, a zeroed buffer and a library cut to its first 0x400 bytes are each read as null
        // rather than throwing.
        Assert.Null(ResourceTexts.Read(null));
        Assert.Null(ResourceTexts.Read(new byte[4096]));
        Assert.Null(ResourceTexts.Read(plain.Take(0x400).ToArray()));
    }

    [Fact]
    public void CodeThatIsNotFoundExactlyOnceOrDoesNotFitIsNotSwitchable() {
        string folder = GameFolder.Temp();
        string exe = Path.Combine(folder, "run.exe");
        byte[] image = File.ReadAllBytes(exe);
        // Single already fails here if a pattern is not unique in the unchanged image.
        Func<Patch, long> at = p => Patch.FindAll(image, p.Patterns.First()).Single();
        // A second copy of SquadLimit, a GUID push that does not fit its pointer, and CupDraw's
        // helper space taken.
        Array.Copy(image, at(The<SquadLimit>()), image, 0x400 + 0x900, 32);
        // Adds one to the byte 7 bytes into DefaultSoundDevice's match.
        image[at(The<DefaultSoundDevice>()) + 7]++;
        // A nonzero byte in the helper area of the last section marks that space as taken.
        image[CupDraw.HelperAt(CupDraw.LastSection(PeFile.Read(image))) + 5] = 1;
        File.WriteAllBytes(exe, image);
        GameInstall install = GameInstall.Detect(folder);
        Assert.Equal(PatchKind.Exe, install.Kind);
        // Exactly these three are refused, in Patch.All order; every other code patch stays
        // switchable.
        Assert.Equal(new Patch[] { The<SquadLimit>(), The<DefaultSoundDevice>(), The<CupDraw>() },
            Patch.All.Where(p => !(p is FilePatch) && !install.CanApply(p)));
    }

    [Fact]
    public void TextFilesOutsideBothStatesAndUnknownKeysAreLeftAlone() {
        string folder = GameFolder.Temp();
        string events = Path.Combine(folder, Patch101.Events), resdll = Path.Combine(folder, TextPatch.ResourceFile);
        // Event 911 gets a text that neither state has, so the long event file matches neither
        // state.
        string[] texts = GameFolder.EventTexts();
        texts[911] = "Anderer Text";
        byte[] other = EventFile.Write(File.ReadAllBytes(events), texts);
        File.WriteAllBytes(events, other);
        var files = new GameFiles(folder, "run.exe");
        // The patch still reports On, while the long file keeps its bytes and only the short file
        // is changed.
        The<TextTypos>().Switch(files, true);
        Assert.Equal(FileState.On, The<TextTypos>().State(files));
        Assert.Equal(other, File.ReadAllBytes(events));
        Assert.Equal("rechter Verteidiger", EventFile.Read(files.Read(Patch101.EventsShort))[911]);

        // A key that no patch has makes every text patch's state unknown.
        File.WriteAllBytes(resdll, ResourceTexts.Read(File.ReadAllBytes(resdll)).Write(new[] { "Fremd" }, new Dictionary<long, byte[]>()));
        GameInstall install = GameInstall.Detect(folder);
        // After that, no text patch can be applied or reads as applied.
        Assert.All(Patch.All.OfType<TextPatch>(), p => Assert.False(install.CanApply(p) || install.IsApplied(p)));
    }
}
