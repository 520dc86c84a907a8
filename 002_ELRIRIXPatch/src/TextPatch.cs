/*
 * Applies text changes in three kinds of store: string and dialog resources in the resource
 * library, XOR-chained event text files, and a plain tips file. For resources, the patches in
 * effect are recorded as a list of applied keys. Build always regenerates the library from the
 * original texts, adding the changes of every applied patch in InOrder order, so switching one
 * patch never stacks edits. Event and tips files are judged by their content instead: Data works
 * out which state each file is in and prepares its bytes for both states. EventFile, StringTable
 * and DialogTexts read and rewrite the three binary formats, keeping the bytes they don't edit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ELRIRIXPatch {
    /// <summary>
    /// Subclasses supply Changes, and each change names its source and ids. Key, the class name, is
    /// what the resource library records once the patch is applied.
    /// </summary>
    internal abstract class TextPatch : FilePatch {
        internal const string ResourceFile = "RESDLL.dll";
        internal static readonly string TipsFile = Path.Combine("TEXTE", "tips.txt");
        internal static readonly string[] EventFiles = new[] {
            Patch101.EventsShort,
            Patch101.Events
        };
        /// <summary>
        /// Windows code page 1252, used for both the event files and the tips file.
        /// </summary>
        internal static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        internal abstract TextChange[] Changes { get; }

        public override PatchGroup Group { get { return PatchGroup.Texts; } }
        internal override bool NeedsExe { get { return false; } }
        internal string Key { get { return GetType().Name; } }
        /// <summary>
        /// Top-level patches come first, then the members of each GameBugs group. This order
        /// decides which change runs first when several touch the same text, and only keys of these
        /// patches are accepted as applied.
        /// </summary>
        internal static IEnumerable<TextPatch> InOrder {
            get {
                return Patch.All.Concat(Patch.All.OfType<GameBugs>().SelectMany(b => b.Members)).OfType<TextPatch>();
            }
        }

        private IEnumerable<TextChange> In(TextSource source) {
            return Changes.Where(c => c.Source == source);
        }

        /// <summary>
        /// Unknown when the library can't be read, records a key no known patch has, or its
        /// original texts lack what this patch expects. Off when this patch's key is missing or any
        /// event or tips file is found in its off form. On otherwise. Files that match neither form
        /// yield nothing, so they don't affect the result.
        /// </summary>
        public override FileState State(GameFiles files) {
            ResourceTexts texts = ResourceTexts.Read(files.Read(ResourceFile));
            if (texts == null ||
                  (!texts.Applied.All(key => InOrder.Any(p => p.Key == key))) ||
                  (!Fits(texts))) {
                return FileState.Unknown;
            }

            if (!texts.Applied.Contains(Key) ||
                  !Data(files).All(d => d.IsOn)) {
                return FileState.Off;
            }

            return FileState.On;
        }

        /// <summary>
        /// The library is rebuilt only when the key set actually changes. Event and tips files are
        /// written only where Data reports them in the other state, using the bytes it prepared for
        /// the requested state.
        /// </summary>
        public override void Switch(GameFiles files, bool on) {
            ResourceTexts texts = ResourceTexts.Read(files.Read(ResourceFile));
            if (texts.Applied.Contains(Key) != on) {
                HashSet<string> keys = new HashSet<string>(texts.Applied);
                if (on) {
                    keys.Add(Key);
                }
                else {
                    keys.Remove(Key);
                }
                files.Write(ResourceFile, Build(texts, keys));
            }

            foreach (DataFile file in Data(files).Where(d => d.IsOn != on)) {
                files.Write(file.Name, on ? file.On : file.Off);
            }
        }

        /// <summary>
        /// Checks against the original texts rather than the current ones, so the answer doesn't
        /// depend on which patches are already applied. For a dialog, one matching text among its
        /// caption and control titles is enough.
        /// </summary>
        private bool Fits(ResourceTexts texts) {
            return
              In(TextSource.String).All(c => c.Ids.All(id => {
                  string text = texts.OriginalString(id);
                  return text != null && c.IsIn(text, false);
              })) &&
              In(TextSource.Dialog).All(c => c.Ids.All(id => {
                  DialogTexts text = texts.OriginalDialog(id);
                  return text != null && text.Texts.Any(t => c.IsIn(t, false));
              }));
        }

        /// <summary>
        /// Starts from the original resources every time, so the result depends only on the key
        /// set. String ids map to Win32 string table blocks as id / 16 + 1 with index id % 16; for
        /// example, id 37 lies in block 3 at index 5. Resource type 6 is a string table and type 5
        /// a dialog.
        /// </summary>
        private static byte[] Build(ResourceTexts texts, HashSet<string> keys) {
            TextPatch[] patches = InOrder.Where(p => keys.Contains(p.Key)).ToArray();
            Dictionary<long, byte[]> replaced = new Dictionary<long, byte[]>();

            IEnumerable<TextChange> strings = patches.SelectMany(p => p.In(TextSource.String));
            foreach (int block in strings.SelectMany(c => c.Ids).Select(id => id / 16 + 1).Distinct()) {
                byte[] bytes = texts.Original(6, block);
                string[] all = StringTable.Read(bytes);

                // Every string change is revisited for each block, but only its ids that fall in
                // this block are applied. They run in patch order, so later patches see earlier
                // edits.
                foreach (TextChange change in strings) {
                    foreach (int id in change.Ids.Where(i => i / 16 + 1 == block)) {
                        all[id % 16] = change.Apply(all[id % 16], true);
                    }
                }

                // The rebuilt block replaces the resource with the same type and block as the one
                // read above.
                replaced[ResourceTexts.Key(6, block)] = StringTable.Write(all, bytes);
            }

            IEnumerable<TextChange> dialogs = patches.SelectMany(p => p.In(TextSource.Dialog));
            foreach (int id in dialogs.SelectMany(c => c.Ids).Distinct()) {
                DialogTexts text = texts.OriginalDialog(id);
                // Each change touching this dialog is applied to all of its texts, in patch order.
                foreach (TextChange change in dialogs.Where(c => c.Ids.Contains(id))) {
                    text.Change(t => change.Apply(t, true));
                }
                replaced[ResourceTexts.Key(5, id)] = text.Write();
            }

            return texts.Write(patches.Select(p => p.Key), replaced);
        }

        /// <summary>
        /// Uses only the first id of each change, as an index into the file's text list; the on
        /// flag chooses the direction of each change.
        /// </summary>
        private static byte[] ChangeEvents(byte[] bytes, IEnumerable<TextChange> changes, bool on) {
            string[] texts = EventFile.Read(bytes);
            foreach (TextChange change in changes) {
                texts[change.Ids[0]] = change.Apply(texts[change.Ids[0]], on);
            }
            return EventFile.Write(bytes, texts);
        }

        /// <summary>
        /// Yields, for each event file and for the tips file, the state the file is in along with
        /// its bytes for both states. An event file matches a state when every event change's text
        /// is present in that form; it can match both states and then appears twice. Missing or
        /// unreadable files, and files matching neither state, yield nothing.
        /// </summary>
        private IEnumerable<DataFile> Data(GameFiles files) {
            TextChange[] changes = In(TextSource.Event).ToArray();

            // With no event changes, every file would match both states trivially, so event files
            // are skipped.
            string[] eventFiles = changes.Length == 0 ? new string[0] : EventFiles;
            foreach (string file in eventFiles) {
                byte[] bytes = files.Read(file);
                string[] texts = EventFile.Read(bytes);
                foreach (bool on in new[] { false, true }) {
                    if (texts != null && changes.All(c => c.Ids[0] < texts.Length && c.IsIn(texts[c.Ids[0]], on))) {
                        yield return new DataFile {
                            Name = file,
                            IsOn = on,
                            Off = on ? ChangeEvents(bytes, changes, false) : bytes,
                            On = on ? bytes : ChangeEvents(bytes, changes, true)
                        };
                    }
                }
            }

            TextChange[] tips = In(TextSource.Tips).ToArray();
            string tipsText = tips.Length == 0 || files.Read(TipsFile) == null ? null : Ansi.GetString(files.Read(TipsFile));
            foreach (bool on in new[] { false, true }) {
                // The tips text must be in exactly one form: present in this state and absent in
                // the other.
                if (tipsText != null && tips.All(c => c.IsIn(tipsText, on) && !c.IsIn(tipsText, !on))) {
                    // Applying with !on turns the current text into the other state, while the
                    // untouched file bytes serve for the current one.
                    string modified = tips.Aggregate(tipsText, (text, c) => c.Apply(text, !on));
                    yield return new DataFile {
                        Name = TipsFile,
                        IsOn = on,
                        Off = on ? Ansi.GetBytes(modified) : files.Read(TipsFile),
                        On = on ? files.Read(TipsFile) : Ansi.GetBytes(modified)
                    };
                }
            }
        }

        internal static byte[] PlainResources(byte[] dll) {
            ResourceTexts texts = ResourceTexts.Read(dll);
            // Writing with no keys and no replaced resources gives the original texts. An unreadable
            // library is returned unchanged.
            return texts == null ? dll : texts.Write(new string[0], new Dictionary<long, byte[]>());
        }

        /// <summary>
        /// Reapplies the patches recorded as applied in dll on top of the plain library. If dll
        /// records none or can't be read, plain is returned as is.
        /// </summary>
        internal static byte[] WithTextsOf(byte[] dll, byte[] plain) {
            List<string> applied = ResourceTexts.Read(dll)?.Applied;
            return applied == null || applied.Count == 0 ? plain : Build(ResourceTexts.Read(plain), new HashSet<string>(applied));
        }

        /// <summary>
        /// Reverts every event change of any text patch that is found in its on form and leaves the
        /// rest. Unreadable files, and files with nothing on, come back unchanged.
        /// </summary>
        internal static byte[] PlainEvents(byte[] bytes) {
            string[] events = EventFile.Read(bytes);
            TextChange[] changes = events == null ? 
                new TextChange[0] : InOrder.SelectMany(p => p.In(TextSource.Event)).Where(c => c.Ids[0] < events.Length && c.IsIn(events[c.Ids[0]], true)).ToArray();
            return changes.Length == 0 ? bytes : ChangeEvents(bytes, changes, false);
        }

        /// <summary>
        /// The file name, the state the file is currently in, and its full contents for each state.
        /// </summary>
        private sealed class DataFile {
            public string Name;
            public bool IsOn;
            public byte[] Off;
            public byte[] On;
        }
    }

    /// <summary>
    /// The layout is a 32-bit payload length, a 32-bit text count, then the payload, where each
    /// stored byte is XORed with the previous stored byte, starting from the first header byte.
    /// Decoded, the payload is a run of NUL-terminated code page 1252 texts.
    /// </summary>
    internal static class EventFile {
        public static string[] Read(byte[] bytes) {
            // Rejects files under 9 bytes and files whose length field doesn't match the payload
            // size.
            if (bytes == null || bytes.Length < 9 || BitConverter.ToInt32(bytes, 0) != bytes.Length - 8) {
                return null;
            }

            byte[] buffer = new byte[bytes.Length - 8];
            byte key = bytes[0];
            for (int i = 0; i < buffer.Length; i++) {
                buffer[i] = (byte) (key ^ bytes[8 + i]);
                key = bytes[8 + i];
            }

            string[] texts = TextPatch.Ansi.GetString(buffer).Split('\0');
            // The payload must end with NUL, so splitting gives one empty piece after the last
            // text. The number of pieces must be the header count plus one, and the empty piece is
            // dropped.
            return buffer[buffer.Length - 1] != 0 || texts.Length != BitConverter.ToInt32(bytes, 4) + 1 ?
              null : texts.Take(texts.Length - 1).ToArray();
        }

        /// <summary>
        /// The count field is copied from original, so texts must keep the original count for Read
        /// to accept the result. The chain starts from the first header byte; for example, key 0x10
        /// with plain bytes 0x41, 0x00 stores 0x51, 0x51, which Read turns back into 0x41, 0x00.
        /// </summary>
        public static byte[] Write(byte[] original, string[] texts) {
            byte[] buffer = TextPatch.Ansi.GetBytes(string.Concat(texts.Select(t => t + "\0").ToArray()));
            byte[] bytes = new byte[8 + buffer.Length];
            BitConverter.GetBytes(buffer.Length).CopyTo(bytes, 0);
            Array.Copy(original, 4, bytes, 4, 4);

            byte key = bytes[0];
            for (int i = 0; i < buffer.Length; i++) {
                bytes[8 + i] = key = (byte) (buffer[i] ^ key);
            }
            return bytes;
        }
    }

    /// <summary>
    /// A string table block holds exactly 16 entries, each a 16-bit character count followed by
    /// that many UTF-16 characters.
    /// </summary>
    internal static class StringTable {
        public static string[] Read(byte[] data) {
            string[] strings = new string[16];
            int at = 0;
            for (int i = 0; i < 16; i++) {
                // A truncated block gives null.
                if (data == null || at + 2 > data.Length) {
                    return null;
                }

                int chars = BitConverter.ToUInt16(data, at);
                if (at + 2 + 2 * chars > data.Length) {
                    return null;
                }

                strings[i] = Encoding.Unicode.GetString(data, at + 2, 2 * chars);
                at += 2 + 2 * chars;
            }
            return strings;
        }

        /// <summary>
        /// Walks the entry lengths of original to find where its 16 entries end, then copies any
        /// trailing bytes after the new entries. strings needs 16 entries.
        /// </summary>
        public static byte[] Write(string[] strings, byte[] original) {
            List<byte> bytes = new List<byte>();
            int at = 0;
            for (int i = 0; i < 16; i++) {
                bytes.AddRange(BitConverter.GetBytes((ushort) strings[i].Length));
                bytes.AddRange(Encoding.Unicode.GetBytes(strings[i]));
                at += 2 + 2 * BitConverter.ToUInt16(original, at);
            }
            return bytes.Concat(original.Skip(at)).ToArray();
        }
    }

    /// <summary>
    /// Splits a Win32 dialog template into raw byte runs, editable texts (the caption and the
    /// control titles) and markers where a control must start on a 4-byte boundary. This lets texts
    /// change length while the template can still be written back.
    /// </summary>
    internal sealed class DialogTexts {
        private readonly List<object> parts = new List<object>();

        private DialogTexts() { }

        public IEnumerable<string> Texts { get { return parts.OfType<string>(); } }

        /// <summary>
        /// Truncated data surfaces as an ArgumentException from U16 or from the library reads, and
        /// yields null.
        /// </summary>
        public static DialogTexts Read(byte[] data) {
            try {
                return data == null ? null : Parse(data);
            }
            catch (ArgumentException) {
                return null;
            }
        }

        private static DialogTexts Parse(byte[] data) {
            DialogTexts dialog = new DialogTexts();

            // An extended template starts with version 1 and signature 0xFFFF, which moves the
            // style, the item count and the end of the fixed header.
            bool extended = U16(data, 0) == 1 && U16(data, 2) == 0xffff;
            uint style = BitConverter.ToUInt32(data, extended ? 12 : 0);
            int items = U16(data, extended ? 16 : 8);

            int done = 0;
            int at = extended ? 26 : 18;
            // Menu and window class are each either a 0xFFFF ordinal or a NUL-terminated name, and
            // they stay in the raw bytes; the caption follows as the first text.
            at = SkipNameOrNumber(data, SkipNameOrNumber(data, at));
            dialog.Raw(data, ref done, at);
            dialog.Text(data, ref done, ref at);

            // With the set-font style, the point size (plus weight, italic and charset in the
            // extended form) and the typeface name are skipped and kept raw.
            if ((style & DialogStyles.DsSetFont) != 0) {
                at = SkipText(data, at + (extended ? 6 : 2));
            }

            for (int i = 0; i < items; i++) {
                dialog.Raw(data, ref done, at);
                // Padding bytes before each control are dropped and replaced by a marker, because
                // Write must recompute them once earlier texts change length.
                done = at = Align(at);
                dialog.parts.Add(Item);

                // Skips the fixed control header, 24 or 18 bytes, and then the control class.
                at = SkipNameOrNumber(data, at + (extended ? 24 : 18));
                dialog.Raw(data, ref done, at);

                // A title given as a 0xFFFF ordinal takes 4 bytes and stays raw.
                if (U16(data, at) == 0xffff) {
                    at += 4;
                }
                else {
                    dialog.Text(data, ref done, ref at);
                }
                // Skips the creation data, which is a 16-bit size followed by that many bytes.
                at += 2 + U16(data, at);
            }

            // The last skip can run past the end without reading anything, so the end is checked
            // here.
            if (at > data.Length) {
                throw new ArgumentException("Dialog ends early.");
            }
            dialog.Raw(data, ref done, data.Length);
            return dialog;
        }

        /// <summary>
        /// Copies the data from done up to end as a raw part and advances done.
        /// </summary>
        private void Raw(byte[] data, ref int done, int end) {
            parts.Add(data.Skip(done).Take(end - done).ToArray());
            done = end;
        }

        /// <summary>
        /// Stores the string without its terminator; Write adds the terminator back.
        /// </summary>
        private void Text(byte[] data, ref int done, ref int at) {
            int end = SkipText(data, at);
            parts.Add(Encoding.Unicode.GetString(data, at, end - at - 2));
            done = at = end;
        }

        public void Change(Func<string, string> change) {
            for (int i = 0; i < parts.Count; i++) {
                string text = parts[i] as string;
                if (text != null) {
                    parts[i] = change(text);
                }
            }
        }

        public byte[] Write() {
            List<byte> bytes = new List<byte>();
            foreach (object part in parts) {
                // Pads with zeros up to the next multiple of 4 of the bytes written so far.
                if (part == Item) {
                    bytes.AddRange(new byte[Align(bytes.Count) - bytes.Count]);
                }
                else {
                    string text = part as string;
                    if (text != null) {
                        bytes.AddRange(Encoding.Unicode.GetBytes(text + "\0"));
                    }
                    else {
                        bytes.AddRange((byte[]) part);
                    }
                }
            }
            return bytes.ToArray();
        }

        private static readonly object Item = new object();

        /// <summary>
        /// Rounds up to a multiple of 4; for example, 5 becomes 8 and 8 stays 8.
        /// </summary>
        private static int Align(int at) { return (at + 3) & ~3; }

        private static int U16(byte[] data, int at) {
            if (at + 2 > data.Length) {
                throw new ArgumentException("Dialog ends early.");
            }
            return BitConverter.ToUInt16(data, at);
        }

        private static int SkipNameOrNumber(byte[] data, int at) {
            return U16(data, at) == 0xffff ? at + 4 : SkipText(data, at);
        }

        private static int SkipText(byte[] data, int at) {
            while (U16(data, at) != 0) {
                at += 2;
            }
            return at + 2;
        }
    }
}
