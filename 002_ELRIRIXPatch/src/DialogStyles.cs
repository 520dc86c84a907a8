/*
 * Rewrites the dialog templates in a resource DLL, changing window styles, the font block, control
 * extended styles and title punctuation. Dialogs walks the PE headers and resource directory to
 * list each type-5 (dialog) resource with its language, id and file offset. Restore passes each
 * one to FixDialog, which edits a copy in place using the tables below, keyed by language and
 * dialog id. Switch writes only when the SHA-256 of the rebuilt resources equals Result, saving
 * the previous resources under Backup first. State compares the same digest against Gog and
 * Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ELRIRIXPatch
{
    internal sealed class DialogStyles : FilePatch
    {
        public override string Name
        {
            get { return "Dialoge mit Titelleiste und Rahmen wie im Original von 1999"; }
        }

        public override string Title
        {
            get { return "Fensterrahmen anzeigen"; }
        }

        internal const string Dll = "RESDLL.dll";

        internal const string Backup = "RESDLL.dll.vor-elririx-patch";

        /// <summary>
        /// Digest, as GameFiles.Sha256 returns it, of the plain resources that State reads as Off;
        /// Backup must also match it for On.
        /// </summary>
        internal static string Gog = "e47e0802188c00b51b227675c172b4fb05bf92af9b3feba95aba3f293c135aae";

        /// <summary>
        /// Digest that Restore must reach; a DLL already matching it counts as switched on.
        /// </summary>
        internal static string Result = "31b058abfc46c3bca421e85952ba57a517292ca7ae2ff6be009dc563d1015adc";

        /// <summary>
        /// Language ids as they appear in the resource directory; Key combines them with dialog
        /// ids.
        /// </summary>
        private const int De = 1031;

        private const int En = 1033;

        private const int Gb = 2057;

        /// <summary>
        /// WS_CAPTION includes the WS_BORDER bit plus WS_DLGFRAME, so ORing it in gives both a
        /// title bar and a frame.
        /// </summary>
        private const uint WsCaption = 0x00C0_0000;

        private const uint WsBorder = 0x0080_0000;

        /// <summary>
        /// DS_SETFONT means a font block follows the title in the template; FixDialog parses that
        /// block only when this bit is set.
        /// </summary>
        internal const uint DsSetFont = 0x0000_0040;

        private const uint WsExTransparent = 0x0000_0020;

        private const uint WsExClientEdge = 0x0000_0200;

        private const string FaceGog = "MS SANS SERIF";

        private const string Face = "MS Sans Serif";

        /// <summary>
        /// Dialogs that keep their stored style; every other dialog not listed in Styles gets
        /// WS_CAPTION ORed in.
        /// </summary>
        private static readonly HashSet<int> Captionless = new HashSet<int>(Keys(De, 108, 129, 181, 183, 188, 189, 196, 203,
            221, 228, 229, 236, 263, 266, 276, 279, 291, 304, 305, 306, 320, 321, 327, 382, 394, 407, 475, 476, 503, 515,
            519, 520, 536, 591, 594, 597, 601, 602, 605, 624, 625, 630, 631, 633)
            .Concat(Keys(En, 205, 206, 226, 621)));

        /// <summary>
        /// Whole style words that replace the stored one outright, taking precedence over both
        /// Captionless and the caption OR. A key listed twice would make ToDictionary throw when
        /// the class is first used.
        /// </summary>
        private static readonly Dictionary<int, uint> Styles = Styled(0x90C8_00C0, Keys(De, 116, 119, 200, 202, 209, 210, 224,
            265, 270, 271, 274, 275, 289, 290, 302, 329, 331, 344, 346, 379, 388, 396, 405, 406, 428, 445, 473, 478, 508,
            509, 513, 517, 524, 531, 532, 559, 567, 570, 574, 575, 576, 592, 603, 606, 608, 609, 613, 620, 626, 223, 492))
            .Concat(Styled(0x90CA_00C0, Keys(De, 297, 314, 332, 378, 479, 482, 541, 102, 571)))
            .Concat(Styled(0x90CA_02C0, Keys(De, 319)))
            .Concat(Styled(0x90C8_02C0, Keys(De, 337)))
            .Concat(Styled(0x90C0_02C0, Keys(De, 505)))
            .Concat(Styled(0x90C8_0AC0, Keys(De, 549)))
            .Concat(Styled(0x4400_0240, Keys(De, 611)))
            .Concat(Styled(0x80C8_00C4, Keys(De, 30721)))
            .Concat(Styled(0x80C8_00C0, Keys(Gb, 231)))
            .ToDictionary(s => s.Key, s => s.Value);

        /// <summary>
        /// Replaces the dialog's extended style word entirely rather than ORing into it.
        /// </summary>
        private static readonly Dictionary<int, uint> ExStyles = new Dictionary<int, uint>
        {
            [Key(De, 613)] = 0x0004_0000
        };

        /// <summary>
        /// Zero-based control indexes, in template order, that get WS_EX_CLIENTEDGE ORed into their
        /// extended style.
        /// </summary>
        private static readonly Dictionary<int, int[]> ClientEdge = new Dictionary<int, int[]>
        {
            [Key(De, 116)] = new[] {55, 56, 94},
            [Key(De, 193)] = new[] {15, 16},
            [Key(De, 200)] = new[] {45, 46},
            [Key(De, 234)] = new[] {13},
            [Key(De, 244)] = new[] {4},
            [Key(De, 262)] = new[] {0, 1, 3},
            [Key(De, 283)] = new[] {16},
            [Key(De, 302)] = new[] {2},
            [Key(De, 322)] = new[] {50},
            [Key(De, 369)] = new[] {2, 3, 4},
            [Key(De, 371)] = new[] {6, 7, 8},
            [Key(De, 383)] = new[] {1, 2, 3},
            [Key(De, 390)] = new[] {2},
            [Key(De, 396)] = new[] {44, 45},
            [Key(De, 403)] = new[] {17, 18, 19},
            [Key(De, 404)] = new[] {1, 2, 3},
            [Key(De, 433)] = new[] {4},
            [Key(De, 440)] = new[] {8, 9},
            [Key(De, 466)] = new[] {1},
            [Key(De, 470)] = new[] {1, 2, 3},
            [Key(De, 484)] = new[] {1, 3},
            [Key(De, 487)] = new[] {1, 2, 3},
            [Key(De, 490)] = new[] {1, 2},
            [Key(De, 491)] = new[] {1, 2, 3},
            [Key(De, 510)] = new[] {19},
            [Key(De, 516)] = new[] {38, 39},
            [Key(De, 541)] = new[] {2},
            [Key(De, 575)] = new[] {34},
            [Key(De, 576)] = new[] {17},
            [Key(De, 581)] = new[] {4, 5, 6},
            [Key(De, 583)] = new[] {2, 3},
            [Key(De, 588)] = new[] {25, 27},
            [Key(De, 596)] = new[] {1, 2},
            [Key(De, 635)] = new[] {5},
            [Key(Gb, 231)] = new[] {9, 10}
        };

        /// <summary>
        /// These controls are also in ClientEdge, so the client edge replaces their WS_BORDER,
        /// which is cleared here.
        /// </summary>
        private static readonly Dictionary<int, int[]> BorderInstead = new Dictionary<int, int[]>
        {
            [Key(De, 490)] = new[] {1, 2}
        };

        /// <summary>
        /// Index 4 is absent, so that control keeps its extended style.
        /// </summary>
        private static readonly Dictionary<int, int[]> Transparent = new Dictionary<int, int[]>
        {
            [Key(De, 598)] = new[] {0, 1, 2, 3, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16}
        };

        /// <summary>
        /// In extended templates, control ids stored as 0xFFFF are widened to 0xFFFFFFFF, except at
        /// these indexes.
        /// </summary>
        private static readonly Dictionary<int, int[]> KeepId = new Dictionary<int, int[]>
        {
            [Key(De, 382)] = new[] {5}
        };

        private static readonly HashSet<int> Quotes = new HashSet<int>(Keys(De, 237, 296, 593));

        private static int Key(int language, int dialog)
        {
            // Language goes in the upper 16 bits and dialog id in the lower; for example,
            // Key(1031, 116) = 0x0407_0074.
            return (language << 16) | dialog;
        }

        private static IEnumerable<int> Keys(int language, params int[] dialogs)
        {
            return dialogs.Select(d => Key(language, d));
        }

        private static IEnumerable<KeyValuePair<int, uint>> Styled(uint style, IEnumerable<int> dialogs)
        {
            return dialogs.Select(d => new KeyValuePair<int, uint>(d, style));
        }

        public override FileState State(GameFiles files)
        {
            var dll = files.Read(Dll);
            // Both the Off and On checks hash the output of PlainResources rather than the raw
            // file.
            var hash = GameFiles.Sha256(TextPatch.PlainResources(dll));
            if (hash == Gog) return FileState.Off;
            if (hash != Result) return FileState.Unknown;
            // If the DLL has the target digest but the backup does not hold the Gog digest, the
            // state is Fixed rather than On.
            return GameFiles.Sha256(files.Read(Backup)) == Gog ? FileState.On : FileState.Fixed;
        }

        public override void Switch(GameFiles files, bool on)
        {
            var dll = files.Read(Dll);
            var plain = TextPatch.PlainResources(dll);
            var isOn = GameFiles.Sha256(plain) == Result;
            // Returning here keeps Backup from being overwritten with resources that are already
            // in the requested state.
            if (on == isOn) return;

            if (!on)
            {
                // The DLL is rebuilt from the backup before the backup entry is written as null.
                files.Write(Dll, TextPatch.WithTextsOf(dll, files.Read(Backup)));
                files.Write(Backup, null);
                return;
            }

            var fixedDll = Restore(plain);
            // Mit einem nachgebauten Stilwort glücklich werden - lieber lassen und sagen, was nicht stimmt
            if (GameFiles.Sha256(fixedDll) != Result)
                throw new InvalidOperationException(Dll + ": Das Ergebnis ist nicht wie erwartet, die Dialoge bleiben unverändert.");
            // Backup is written before the DLL, so the previous resources are stored first.
            files.Write(Backup, plain);
            files.Write(Dll, TextPatch.WithTextsOf(dll, fixedDll));
        }

        internal static byte[] Restore(byte[] dll)
        {
            // Dialogs reads the unmodified input lazily while FixDialog edits the clone, so
            // earlier edits never shift later parsing.
            var fixedDll = (byte[]) dll.Clone();
            foreach (var dialog in Dialogs(dll))
                FixDialog(fixedDll, dialog[2], dialog[0], dialog[1]);
            return fixedDll;
        }

        private static int U16(byte[] b, int at) => BitConverter.ToUInt16(b, at);

        private static uint U32(byte[] b, int at) => BitConverter.ToUInt32(b, at);

        private static void Put(byte[] b, int at, uint value) => BitConverter.GetBytes(value).CopyTo(b, at);

        internal static IEnumerable<int[]> Dialogs(byte[] dll)
        {
            // Reads e_lfanew at 0x3C. The section table starts after the 24-byte file header plus
            // SizeOfOptionalHeader (at pe+20), and pe+6 gives the number of sections.
            var pe = (int) U32(dll, 0x3C);
            var sections = pe + 24 + U16(dll, pe + 20);
            // Per 40-byte section header, this takes VirtualSize (+8), VirtualAddress (+12),
            // SizeOfRawData (+16) and PointerToRawData (+20).
            var table = Enumerable.Range(0, U16(dll, pe + 6)).Select(i => new[]
            {
                (int) U32(dll, sections + 40 * i + 8), (int) U32(dll, sections + 40 * i + 12),
                (int) U32(dll, sections + 40 * i + 16), (int) U32(dll, sections + 40 * i + 20)
            }).ToArray();
            // Maps an RVA to a file offset through the section containing it, using the larger of
            // the virtual and raw sizes. First throws if no section contains the RVA.
            Func<int, int> file = rva =>
            {
                var s = table.First(t => rva >= t[1] && rva < t[1] + Math.Max(t[0], t[2]));
                return s[3] + rva - s[1];
            };

            // Offset 96 is where the data directories start in a PE32 optional header; the
            // resource directory is entry 2, so its RVA sits at 96 + 2 × 8 = 112.
            var root = file((int) U32(dll, pe + 24 + 96 + 16));
            // A resource directory holds its named and id entry counts at +12 and +14, followed by
            // 8-byte entries from +16. The high bit marking a subdirectory is masked off, leaving
            // the offset from the resource root.
            Func<int, IEnumerable<int[]>> entries = at => Enumerable.Range(0, U16(dll, root + at + 12) + U16(dll, root + at + 14))
                .Select(i => new[] {(int) U32(dll, root + at + 16 + 8 * i), (int) U32(dll, root + at + 20 + 8 * i) & 0x7FFFFFFF});

            // Walks three levels (type, name, language) for type 5 only. The language entry points
            // to a data entry whose first dword is the data RVA, which is then mapped to a file
            // offset.
            return entries(0)
                .Where(t => t[0] == 5).SelectMany(type => entries(type[1]), (type, dialog) => new {type, dialog})
                .SelectMany(a => entries(a.dialog[1]), (a, language) =>
                    new[] {language[0], a.dialog[0], file((int) U32(dll, root + language[1]))});
        }

        // Das Ende der Zeichenfolge bei b, mit 0000 abgeschlossen; FFFF davor leitet eine Nummer ein
        private static int StringEnd(byte[] b, int at)
        {
            // For example, "OK" plus its terminator at offset 0 ends at 6, and FFFF 0064 ends at
            // 4.
            if (U16(b, at) != 0xFFFF) while (U16(b, at) != 0) at += 2; else return at + 4;
            return at + 2;
        }

        private static void FixDialog(byte[] b, int at, int language, int dialog)
        {
            var key = Key(language, dialog);
            // An extended template starts with version 1 and signature 0xFFFF, which moves the
            // style, extended style and count fields. A plain template has style at 0, extended
            // style at 4 and count at 8.
            var ex = U16(b, at) == 1 && U16(b, at + 2) == 0xFFFF;
            var styleAt = ex ? at + 12 : at;
            var exStyleAt = ex ? at + 8 : at + 4;
            var countAt = ex ? at + 16 : at + 8;

            uint style;
            // Replacing the style from Styles takes precedence, so a dialog listed there is never
            // also ORed with WS_CAPTION.
            if (Styles.TryGetValue(key, out style)) Put(b, styleAt, style);
            else if (!Captionless.Contains(key)) Put(b, styleAt, U32(b, styleAt) | WsCaption);

            uint exStyle;
            if (ExStyles.TryGetValue(key, out exStyle)) Put(b, exStyleAt, exStyle);

            var count = U16(b, countAt);
            // Adding 10 skips the count and the four coordinate words to reach the menu; the two
            // StringEnd calls skip the menu and class to land on the title.
            var title = StringEnd(b, StringEnd(b, countAt + 10));
            var next = StringEnd(b, title);

            // Apostrophes become double quotes in the title only; next - 2 stops before the
            // terminator.
            if (Quotes.Contains(key))
                for (var c = title; c < next - 2; c += 2)
                    b[c] = b[c] == 39 && b[c + 1] == 0 ? (byte) 34 : b[c];

            // Reads the style after any replacement above, so the font block is parsed according
            // to the new style word.
            if ((U32(b, styleAt) & DsSetFont) != 0)
            {
                // The extended font block is point size, weight, italic byte and charset byte
                // before the face, so next+5 is the charset, set here to 1 (DEFAULT_CHARSET). A
                // plain block has only the point size.
                if (ex) b[next + 5] = 1;
                next += ex ? 6 : 2;
                var end = StringEnd(b, next);
                // The two face constants have the same length, so the copy overwrites the face in
                // place without moving any later data. end - 2 excludes the terminator.
                if (Encoding.Unicode.GetString(b, next, end - 2 - next) == FaceGog) Encoding.Unicode.GetBytes(Face).CopyTo(b, next);
                next = end;
            }

            for (var i = 0; i < count; i++)
            {
                // Control items are DWORD-aligned; for example, 0x4E becomes (0x4E + 3) & ~3 =
                // 0x50.
                next = (next + 3) & ~3;
                // An extended item has help id, extended style and style at 0, 4 and 8, and a
                // dword id at 20. A plain item has style at 0 and extended style at 4.
                var itemStyle = ex ? next + 8 : next;
                var itemExStyle = next + 4;
                if (ex && U32(b, next + 20) == 0xFFFF && !In(KeepId, key, i)) Put(b, next + 20, 0xFFFFFFFF);
                if (In(ClientEdge, key, i)) Put(b, itemExStyle, U32(b, itemExStyle) | WsExClientEdge);
                if (In(Transparent, key, i)) Put(b, itemExStyle, U32(b, itemExStyle) | WsExTransparent);
                if (In(BorderInstead, key, i)) Put(b, itemStyle, U32(b, itemStyle) & ~WsBorder);
                // This skips the class and title strings, which start at 24 (extended) or 18
                // (plain). Then it skips the creation data: a word count followed by that many
                // bytes, so a count of 0 advances by 2.
                next = StringEnd(b, StringEnd(b, next + (ex ? 24 : 18)));
                next += 2 + U16(b, next);
            }
        }

        private static bool In(Dictionary<int, int[]> table, int key, int control)
        {
            int[] controls;
            return table.TryGetValue(key, out controls) && controls.Contains(control);
        }
    }
}
