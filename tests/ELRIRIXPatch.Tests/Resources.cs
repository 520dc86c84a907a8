/*
 * Reads the texts a patched folder now holds, to check each change of a text patch. Current walks
 * the PE resource directory by hand, through type, name and language, to the bytes of one
 * resource. AssertOn reads the library once and looks each string or dialog id up through Current;
 * event and tips changes are read from their own files instead.
 */
extern alias ELRIRIXPatch;
using System;
using System.IO;
using System.Linq;
using ELRIRIXPatch::ELRIRIXPatch;
using Xunit;

/// <summary>Reads the texts a game folder has now, to check a text patch against them.</summary>
static class Resources {
    /// <summary>The data of a resource as the library's directory points to it now.</summary>
    internal static byte[] Current(byte[] dll, int type, int name) {
        PeFile pe = PeFile.Read(dll);
        // root is the file offset of the resource directory; at is the offset of the current
        // directory table relative to root.
        int root = (int) pe.OffsetAt(pe.ResourceRva), at = 0;
        foreach (int id in new[] { type, name, -1 }) {
            // A directory table stores its named and ID entry counts at bytes 12 and 14; their sum
            // is the number of 8-byte entries starting at byte 16.
            int count = BitConverter.ToUInt16(dll, root + at + 12) + BitConverter.ToUInt16(dll, root + at + 14);
            // At the type and name levels the entry with that ID is taken; -1 at the language
            // level takes the first entry, whatever its ID.
            int entry = Enumerable.Range(0, count).Select(i => root + at + 16 + 8 * i).First(e => id < 0 || BitConverter.ToInt32(dll, e) == id);
            // The low 31 bits of an entry's second word give the next offset from root; the top
            // bit only marks a subdirectory.
            at = BitConverter.ToInt32(dll, entry + 4) & 0x7FFFFFFF;
        }
        // The leaf holds the data's RVA and size; the RVA is turned into a file offset for the
        // slice.
        return dll.Slice(pe.OffsetAt(BitConverter.ToUInt32(dll, root + at)), BitConverter.ToInt32(dll, root + at + 4));
    }

    internal static void AssertOn(string folder, TextPatch patch) {
        byte[] dll = File.ReadAllBytes(Path.Combine(folder, TextPatch.ResourceFile));
        foreach (TextChange change in patch.Changes) {
            // Only String and Dialog changes are looked up by resource id; every other source gets
            // an empty loop.
            foreach (int id in change.Source == TextSource.String || change.Source == TextSource.Dialog ? change.Ids : new int[0]) {
                // A string table block holds 16 strings and has ID id/16 + 1, so id 1019 lies in
                // block 64 at index 11.
                var texts = change.Source == TextSource.String
                    ? new[] { StringTable.Read(Current(dll, 6, id / 16 + 1))[id % 16] }
                    : DialogTexts.Read(Current(dll, 5, id)).Texts;
                Assert.True(texts.Any(t => change.IsIn(t, true)), patch.Key + " " + id);
            }
            // An event change must be found in every event file, at its first id.
            if (change.Source == TextSource.Event)
                foreach (string file in TextPatch.EventFiles)
                    Assert.True(change.IsIn(EventFile.Read(File.ReadAllBytes(Path.Combine(folder, file)))[change.Ids[0]], true), file);
            // Tips are decoded with the patch's ANSI encoding before the search.
            if (change.Source == TextSource.Tips)
                Assert.True(change.IsIn(TextPatch.Ansi.GetString(File.ReadAllBytes(Path.Combine(folder, TextPatch.TipsFile))), true));
        }
    }
}
