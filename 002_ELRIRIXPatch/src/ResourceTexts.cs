using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ELRIRIXPatch {
    internal enum TextSource { String, Dialog, Event, Tips }

    /// <summary>
    /// One text edit of a TextPatch. String, dialog and tips changes replace every occurrence of
    /// the old wording; an event change swaps the whole text and leaves any other text alone.
    /// </summary>
    internal sealed class TextChange {
        private readonly string from;
        private readonly string to;

        private TextChange(TextSource source, string from, string to, int[] ids) {
            Source = source;
            this.from = from;
            this.to = to;
            Ids = ids;
        }

        public TextSource Source { get; private set; }
        /// <summary>String or dialog ids; an event change holds its event number only.</summary>
        public int[] Ids { get; private set; }

        public static TextChange Strings(string from, string to, params int[] ids) {
            return new TextChange(TextSource.String, from, to, ids);
        }

        public static TextChange Dialogs(string from, string to, params int[] ids) {
            return new TextChange(TextSource.Dialog, from, to, ids);
        }

        public static TextChange Event(int id, string from, string to) {
            return new TextChange(TextSource.Event, from, to, new[] { id });
        }

        public static TextChange Tips(string from, string to) {
            return new TextChange(TextSource.Tips, from, to, new int[0]);
        }

        /// <summary>Whether the text holds the wording of the given state.</summary>
        public bool IsIn(string text, bool on) {
            string wording = on ? to : from;
            return Source == TextSource.Event ? text == wording : text.Contains(wording);
        }

        /// <summary>Brings the text into the given state.</summary>
        public string Apply(string text, bool on) {
            string old = on ? from : to, wording = on ? to : from;
            if (Source == TextSource.Event) return text == old ? wording : text;
            return text.Replace(old, wording);
        }
    }

    /// <summary>
    /// The event files that TextPatch edits, relative to the game folder.
    /// </summary>
    internal static class Patch101 {
        // Not known from the code: the names of the game's two event files. They must match the
        // files of the game folder (and the stand-in folder the tests make).
        internal static readonly string EventsShort = Path.Combine("TEXTE", "ereignis_kurz.dat");
        internal static readonly string Events = Path.Combine("TEXTE", "ereignis.dat");
    }

    /// <summary>
    /// The string and dialog resources of RESDLL.dll. A written file keeps the original file and
    /// the keys of the applied text patches after its end, so the original texts are always at
    /// hand and writing nothing gives the original back byte for byte. Changed resources go to
    /// an added section; the original resource data stays where it was.
    /// </summary>
    internal sealed class ResourceTexts {
        /// <summary>The last bytes of a written file, after the lengths of original and keys.</summary>
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("ELRIRIX\x01");
        private const string SectionName = ".texte";

        private readonly byte[] original;
        private readonly PeFile pe;
        /// <summary>Key to the file offset of the data entry of its first language.</summary>
        private readonly Dictionary<long, int> entries = new Dictionary<long, int>();

        private ResourceTexts(byte[] original, PeFile pe, List<string> applied) {
            this.original = original;
            this.pe = pe;
            Applied = applied;
        }

        /// <summary>The keys of the applied text patches.</summary>
        public List<string> Applied { get; private set; }

        public static long Key(int type, int name) {
            return ((long) type << 32) | (uint) name;
        }

        /// <summary>Null when the bytes are no PE file with a resource directory.</summary>
        public static ResourceTexts Read(byte[] dll) {
            if (dll == null) return null;
            byte[] original = dll;
            var applied = new List<string>();
            int end = dll.Length - Magic.Length;
            if (end >= 8 && dll.Skip(end).SequenceEqual(Magic)) {
                int length = BitConverter.ToInt32(dll, end - 8), keys = BitConverter.ToInt32(dll, end - 4);
                int start = end - 8 - keys - length;
                if (length < 0 || keys < 0 || start < 0) return null;
                original = dll.Slice(start, length);
                applied.AddRange(Encoding.UTF8.GetString(dll, start + length, keys).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            PeFile pe = PeFile.Read(original);
            if (pe == null || pe.ResourceRva == 0) return null;
            var texts = new ResourceTexts(original, pe, applied);
            try {
                long root = pe.OffsetAt(pe.ResourceRva);
                if (root < 0) return null;
                foreach (int[] type in texts.Entries((int) root, 0))
                    foreach (int[] name in texts.Entries((int) root, type[1]))
                        foreach (int[] language in texts.Entries((int) root, name[1]).Take(1))
                            texts.entries[Key(type[0], name[0])] = (int) root + language[1];
            }
            catch (ArgumentException) {
                return null;
            }
            return texts;
        }

        /// <summary>
        /// The {id, offset from root} pairs of a directory; named entries are left out, as the
        /// game's strings and dialogs have numbers.
        /// </summary>
        private IEnumerable<int[]> Entries(int root, int at) {
            int count = PeFile.U16(original, root + at + 12) + PeFile.U16(original, root + at + 14);
            return Enumerable.Range(0, count)
                .Select(i => new[] { (int) PeFile.U32(original, root + at + 16 + 8 * i), (int) (PeFile.U32(original, root + at + 20 + 8 * i) & 0x7FFFFFFF) })
                .Where(e => e[0] >= 0).ToList();
        }

        /// <summary>The original data of a resource, or null when the library has none.</summary>
        public byte[] Original(int type, int name) {
            int entry;
            if (!entries.TryGetValue(Key(type, name), out entry)) return null;
            long at = pe.OffsetAt(PeFile.U32(original, entry));
            return at < 0 ? null : original.Slice(at, (int) PeFile.U32(original, entry + 4));
        }

        public string OriginalString(int id) {
            string[] block = StringTable.Read(Original(6, id / 16 + 1));
            return block == null ? null : block[id % 16];
        }

        public DialogTexts OriginalDialog(int id) {
            return DialogTexts.Read(Original(5, id));
        }

        /// <summary>
        /// The original library with the replaced resources and the applied keys. With no keys
        /// and nothing replaced, this is the original file.
        /// </summary>
        public byte[] Write(IEnumerable<string> applied, Dictionary<long, byte[]> replaced) {
            string[] keys = applied.ToArray();
            if (keys.Length == 0 && replaced.Count == 0) return (byte[]) original.Clone();

            int optional = pe.OptionalHeader, count = PeFile.U16(original, optional - 18);
            uint sectionAlign = PeFile.U32(original, optional + 32), fileAlign = PeFile.U32(original, optional + 36);
            int header = pe.SectionTable + 40 * count;
            if (header + 40 > PeFile.U32(original, optional + 60) || pe.Sections.Any(s => s.RawSize > 0 && s.Raw < header + 40))
                throw new InvalidOperationException(TextPatch.ResourceFile + ": Im Kopf der Datei ist kein Platz für die geänderten Texte.");

            var data = new List<byte>();
            uint va = Align(pe.Sections.Max(s => s.VirtualAddress + Math.Max(s.VirtualSize, (uint) s.RawSize)), sectionAlign);
            int raw = (int) Align((uint) original.Length, fileAlign);
            var image = new byte[raw];
            original.CopyTo(image, 0);
            foreach (KeyValuePair<long, byte[]> resource in replaced) {
                int entry = entries[resource.Key];
                BitConverter.GetBytes(va + (uint) data.Count).CopyTo(image, entry);
                BitConverter.GetBytes(resource.Value.Length).CopyTo(image, entry + 4);
                data.AddRange(resource.Value);
                data.AddRange(new byte[Align((uint) data.Count, 8) - data.Count]);
            }
            uint rawSize = Align((uint) data.Count, fileAlign);
            Encoding.ASCII.GetBytes(SectionName).CopyTo(image, header);
            BitConverter.GetBytes(data.Count).CopyTo(image, header + 8);
            BitConverter.GetBytes(va).CopyTo(image, header + 12);
            BitConverter.GetBytes(rawSize).CopyTo(image, header + 16);
            BitConverter.GetBytes(raw).CopyTo(image, header + 20);
            // Initialised data, readable.
            BitConverter.GetBytes(0x40000040).CopyTo(image, header + 36);
            BitConverter.GetBytes((ushort) (count + 1)).CopyTo(image, optional - 18);
            BitConverter.GetBytes(Align(va + (uint) data.Count, sectionAlign)).CopyTo(image, optional + 56);

            byte[] names = Encoding.UTF8.GetBytes(string.Join("\n", keys));
            return image.Concat(data).Concat(new byte[rawSize - data.Count]).Concat(original).Concat(names)
                .Concat(BitConverter.GetBytes(original.Length)).Concat(BitConverter.GetBytes(names.Length)).Concat(Magic).ToArray();
        }

        private static uint Align(uint value, uint alignment) {
            return alignment == 0 ? value : (value + alignment - 1) / alignment * alignment;
        }
    }
}
