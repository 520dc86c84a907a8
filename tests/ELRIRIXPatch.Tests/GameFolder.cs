/*
 * Builds a game folder on disk from the patch classes themselves, so each patch finds its original
 * bytes or old wording. Write creates the files: Exe puts each code patch's first pattern in its
 * own 0x100-byte .text slot and adds a user32 import table, Resdll turns old strings and dialogs
 * into a German resource tree, and Pe wraps either set of sections in a minimal 32-bit image.
 */
extern alias ELRIRIXPatch;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ELRIRIXPatch::ELRIRIXPatch;

/// <summary>
/// Stand-in for an "Anstoss 2 Gold" game folder, made from what the program's code knows: an exe
/// holding each code patch's original bytes once, a RESDLL.dll whose strings and dialogs hold
/// each text patch's old wording, both event files, TEXTE/tips.txt and the GOG ddraw.dll.
/// stubs/a2gold/make.sh writes one for trying the program by hand.
/// </summary>
public static class GameFolder {
    internal const uint Base = 0x400000;
    internal static readonly string[] Imports = { "GetBitmapBits", "GetDC", "GetDIBits", "ReleaseDC", "GetClientRect", "CopyRect" };

    /// <summary>Writes the folder; packed gives an exe without any patch's code.</summary>
    public static string Write(string folder, bool packed = false) {
        Directory.CreateDirectory(Path.Combine(folder, "TEXTE"));
        File.WriteAllBytes(Path.Combine(folder, GameInstall.ExeNames[0]), Exe(packed));
        File.WriteAllBytes(Path.Combine(folder, TextPatch.ResourceFile), Resdll());
        foreach (string name in TextPatch.EventFiles) File.WriteAllBytes(Path.Combine(folder, name), Events());
        File.WriteAllBytes(Path.Combine(folder, TextPatch.TipsFile), TextPatch.Ansi.GetBytes("Tipp: Ein Trainingslager kostet 50.000 DM.\r\nTipp: Sparen Sie jede DM.\r\n"));
        // The wrapper gets its name bytes, then the clipping's original bytes twice, each after 16
        // zero bytes.
        File.WriteAllBytes(Path.Combine(folder, AnimationEdge.Wrapper), AnimationEdge.WrapperName
            .Concat(new byte[16]).Concat(WrapperClipping.Original).Concat(new byte[16]).Concat(WrapperClipping.Original).ToArray());
        return folder;
    }

    public static string Temp(bool packed = false) {
        // A Guid in "N" form gives each call its own folder under the temp path.
        return Write(Path.Combine(Path.GetTempPath(), "a2gold-" + Guid.NewGuid().ToString("N")), packed);
    }

    /// <summary>
    /// An import's slot address is base + .idata RVA 0x20000 + 68 + 4 × index; GetClientRect, at
    /// index 4, gives 0x420054.
    /// </summary>
    internal static uint Iat(string name) { return Base + 0x20000 + 68 + 4 * (uint) Array.IndexOf(Imports, name); }

    // --- The exe: .text at RVA 0x10000 with one pattern per 0x100 bytes, imports at 0x20000 ---
    static byte[] Exe(bool packed) {
        var text = new byte[0x1000];
        int slot = 0;
        // Each call takes the next 0x100 slot, copies the code and then lets fix overwrite parts
        // of it in place.
        Action<byte[], Action<byte[], int>> put = (code, fix) => {
            int at = 0x100 * slot++;
            code.CopyTo(text, at);
            fix?.Invoke(text, at);
        };
        if (!packed) {
            // Only non-file patches get a slot, with their first pattern's wildcards written as 0;
            // DefaultSoundDevice gets values at offsets 2, 7 and 27, and CupDraw gets the
            // GetBitmapBits slot address at 27.
            foreach (Patch patch in Patch.All.Where(p => !(p is FilePatch)))
                put(patch.Patterns.First().Select(b => b ?? 0).ToArray(), patch is DefaultSoundDevice
                    ? (t, at) => { U32(t, at + 2, 0x501018); U32(t, at + 7, 0x501000); U32(t, at + 27, 0x501018); }
                    : patch is CupDraw ? (t, at) => U32(t, at + 27, Iat("GetBitmapBits")) : (Action<byte[], int>) null);
            // The animation-edge originals follow the patch slots; the blit copy has the
            // GetClientRect slot address put in at offset 11.
            put(AnimationEdge.WindowOriginal, null);
            put(AnimationEdge.WithEntry(AnimationEdge.BlitOriginal, 11, Iat("GetClientRect")), null);
        }
        // Import directory: one descriptor and its end, the name list at 40, the slots at 68, names at 96.
        var idata = new byte[0x200];
        uint rva = 0x20000;
        // The first descriptor holds the name list RVA at 0, the DLL name RVA at 12 and the
        // address table RVA at 16; the second, all zero, ends the list.
        U32(idata, 0, rva + 40); U32(idata, 12, rva + 0x1F0); U32(idata, 16, rva + 68);
        int name = 96;
        for (int i = 0; i < Imports.Length; i++) {
            // Both lists point at the same hint/name entry, whose name starts after a 2-byte hint.
            U32(idata, 40 + 4 * i, rva + (uint) name); U32(idata, 68 + 4 * i, rva + (uint) name);
            Encoding.ASCII.GetBytes(Imports[i]).CopyTo(idata, name + 2);
            // Advances past the hint, the name, the terminator and one pad byte: "GetDC" takes 2 +
            // 5 + 2 = 9 bytes.
            name += 2 + Imports[i].Length + 2;
        }
        Encoding.ASCII.GetBytes("user32.dll").CopyTo(idata, 0x1F0);
        return Pe(rva, 0, Tuple.Create(".text", 0x60000020u, text), Tuple.Create(".idata", 0xC0000040u, idata));
    }

    // --- RESDLL.dll: a .rsrc section at RVA 0x10000 with German string tables and dialogs ---
    static byte[] Resdll() {
        var strings = new SortedDictionary<int, string>();
        var dialogs = new SortedDictionary<int, string>();
        foreach (TextPatch patch in Patch.All.OfType<TextPatch>())
            foreach (TextChange change in patch.Changes.Where(c => c.Source == TextSource.String || c.Source == TextSource.Dialog))
                foreach (int id in change.Ids) {
                    var texts = change.Source == TextSource.String ? strings : dialogs;
                    string old;
                    // Two changes on one id are joined with " / " so both old wordings are found.
                    texts[id] = texts.TryGetValue(id, out old) ? old + " / " + From(change) : From(change);
                }
        // Type 5 holds dialogs and type 6 string blocks, the standard resource type ids.
        var resources = new Dictionary<int, SortedDictionary<int, byte[]>> { [5] = new SortedDictionary<int, byte[]>(), [6] = new SortedDictionary<int, byte[]>() };
        // String ids are grouped in blocks of 16 with block id id / 16 + 1, so id 35 goes to block
        // 3, slot 3.
        foreach (int block in strings.Keys.Select(id => id / 16 + 1).Distinct()) {
            var table = new List<byte>();
            for (int slot = 0; slot < 16; slot++) {
                string text;
                if (!strings.TryGetValue((block - 1) * 16 + slot, out text)) text = "";
                // Each slot is a 16-bit length in UTF-16 units followed by the text without a
                // terminator; empty slots have length 0.
                table.AddRange(BitConverter.GetBytes((ushort) text.Length).Concat(Encoding.Unicode.GetBytes(text)));
            }
            resources[6][block] = table.ToArray();
        }
        foreach (KeyValuePair<int, string> dialog in dialogs) resources[5][dialog.Key] = Dialog(dialog.Value);

        // Directories first (root, then per type, then per name), then data entries, then data.
        var tree = new List<byte>();
        var data = new List<byte>();
        Func<int, List<byte>> directory = count => {
            var d = new List<byte>(new byte[12]);
            d.AddRange(BitConverter.GetBytes((ushort) 0)); d.AddRange(BitConverter.GetBytes((ushort) count));
            return d;
        };
        // The offsets follow the layout order: a 32-byte root, per-type directories, single-entry
        // language directories, 16-byte data entries and then the data. With one dialog and two
        // string blocks this gives names 32, languages 88, entries 160 and blobs 208.
        int names = 16 + 8 * 2, all = resources.Values.Sum(r => r.Count);
        int languages = names + resources.Values.Sum(r => 16 + 8 * r.Count);
        int entries = languages + all * (16 + 8), blobs = entries + all * 16;
        tree.AddRange(directory(2));
        var typeDirs = new List<byte>(); var langDirs = new List<byte>(); var dataEntries = new List<byte>();
        foreach (var type in resources) {
            // The high bit marks an offset to a subdirectory rather than to a data entry.
            tree.AddRange(BitConverter.GetBytes(type.Key)); tree.AddRange(BitConverter.GetBytes(0x80000000 | (uint) (names + typeDirs.Count)));
            typeDirs.AddRange(directory(type.Value.Count));
            foreach (var resource in type.Value) {
                typeDirs.AddRange(BitConverter.GetBytes(resource.Key)); typeDirs.AddRange(BitConverter.GetBytes(0x80000000 | (uint) (languages + langDirs.Count)));
                langDirs.AddRange(directory(1));
                langDirs.AddRange(BitConverter.GetBytes(1031)); langDirs.AddRange(BitConverter.GetBytes(entries + dataEntries.Count));
                // A data entry holds the data's RVA, which is the section RVA 0x10000 plus its
                // offset, and its size.
                dataEntries.AddRange(BitConverter.GetBytes(0x10000 + blobs + data.Count)); dataEntries.AddRange(BitConverter.GetBytes(resource.Value.Length));
                dataEntries.AddRange(new byte[8]);
                data.AddRange(resource.Value); data.AddRange(new byte[(4 - data.Count % 4) % 4]);
            }
        }
        byte[] rsrc = tree.Concat(typeDirs).Concat(langDirs).Concat(dataEntries).Concat(data).ToArray();
        return Pe(0, 0x10000, Tuple.Create(".rsrc", 0x40000040u, rsrc));
    }

    /// <summary>A DLGTEMPLATE with the text as caption and as the title of its one control.</summary>
    static byte[] Dialog(string text) {
        var d = new List<byte>();
        // The style is WS_POPUP | DS_SETFONT; the font flag is why a point size and face name
        // follow the caption.
        d.AddRange(BitConverter.GetBytes(0x80000040u)); d.AddRange(new byte[4]);
        d.AddRange(BitConverter.GetBytes((ushort) 1)); d.AddRange(new byte[] { 0, 0, 0, 0, 100, 0, 50, 0 });
        d.AddRange(new byte[4]);
        d.AddRange(Encoding.Unicode.GetBytes(text + "\0"));
        d.AddRange(BitConverter.GetBytes((ushort) 8)); d.AddRange(Encoding.Unicode.GetBytes("MS SANS SERIF\0"));
        // The item template must start on a 4-byte boundary.
        d.AddRange(new byte[(4 - d.Count % 4) % 4]);
        d.AddRange(BitConverter.GetBytes(0x50000000u)); d.AddRange(new byte[4]);
        // The item sits at 4,4, sized 90×10, with id 0xFFFF and its class given by ordinal 0x0082,
        // a static control.
        d.AddRange(new byte[] { 4, 0, 4, 0, 90, 0, 10, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0x82, 0 });
        d.AddRange(Encoding.Unicode.GetBytes(text + "\0"));
        d.AddRange(new byte[2]);
        return d.ToArray();
    }

    // --- Event files: every event has a text of its own; the patched ones hold the old wording ---
    internal static string[] EventTexts() {
        // There are 920 events, each with its own text; patched ones are replaced by the old
        // wording at their first id.
        string[] texts = Enumerable.Range(0, 920).Select(i => "Ereignis " + i).ToArray();
        foreach (TextChange change in Patch.All.OfType<TextPatch>().SelectMany(p => p.Changes).Where(c => c.Source == TextSource.Event))
            texts[change.Ids[0]] = From(change);
        return texts;
    }

    static byte[] Events() {
        var header = new byte[8];
        U32(header, 4, (uint) EventTexts().Length);
        return EventFile.Write(header, EventTexts());
    }

    internal static string From(TextChange change) {
        return (string) typeof(TextChange).GetField("from", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(change);
    }

    // --- A 32-bit PE: headers in 0x400 bytes, sections at RVA 0x10000 * (i + 1) ---
    static byte[] Pe(uint importRva, uint resourceRva, params Tuple<string, uint, byte[]>[] sections) {
        var image = new List<byte>(new byte[0x400]);
        var h = new byte[0x400];
        h[0] = 0x4D; h[1] = 0x5A; U32(h, 0x3C, 0x80);
        // Writes the PE signature, i386 machine 0x14C and the section count, then the optional
        // header size 224 and flags 0x0102.
        U32(h, 0x80, 0x4550); h[0x84] = 0x4C; h[0x85] = 0x01; h[0x86] = (byte) sections.Length;
        h[0x94] = 224; h[0x96] = 0x02; h[0x97] = 0x01;
        int o = 0x98;
        h[o] = 0x0B; h[o + 1] = 0x01;
        U32(h, o + 28, Base); U32(h, o + 32, 0x1000); U32(h, o + 36, 0x200);
        U32(h, o + 56, 0x10000 * (uint) (sections.Length + 1)); U32(h, o + 60, 0x400); U32(h, o + 92, 16);
        // Data directories 1 and 2 hold the import directory, two 20-byte descriptors, and the
        // resource directory covering the first section.
        U32(h, o + 104, importRva); U32(h, o + 108, importRva == 0 ? 0 : 40u);
        U32(h, o + 112, resourceRva); U32(h, o + 116, resourceRva == 0 ? 0 : (uint) sections[0].Item3.Length);
        for (int i = 0; i < sections.Length; i++) {
            int s = o + 224 + 40 * i;
            byte[] body = sections[i].Item3;
            // The raw size rounds up to 0x200, so a 0x1F1-byte body takes 0x200 and a 0x1000-byte
            // one stays 0x1000.
            uint raw = (uint) (body.Length + 0x1FF) & ~0x1FFu;
            Encoding.ASCII.GetBytes(sections[i].Item1).CopyTo(h, s);
            U32(h, s + 8, (uint) body.Length); U32(h, s + 12, 0x10000 * (uint) (i + 1));
            U32(h, s + 16, raw); U32(h, s + 20, (uint) image.Count); U32(h, s + 36, sections[i].Item2);
            image.AddRange(body); image.AddRange(new byte[raw - body.Length]);
        }
        byte[] file = image.ToArray();
        h.CopyTo(file, 0);
        return file;
    }

    static void U32(byte[] b, int at, uint value) { BitConverter.GetBytes(value).CopyTo(b, at); }
}
