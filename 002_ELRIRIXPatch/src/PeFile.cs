using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ELRIRIXPatch {
    /// <summary>
    /// The headers of a 32-bit PE file as far as the patches need them: sections, imports and
    /// the resource directory.
    /// </summary>
    internal sealed class PeFile {
        internal sealed class Section {
            public string Name;
            public uint Characteristics;
            public uint VirtualAddress;
            public uint VirtualSize;
            /// <summary>PointerToRawData</summary>
            public long Raw;
            /// <summary>SizeOfRawData</summary>
            public long RawSize;
        }

        private readonly List<Section> sections = new List<Section>();

        /// <summary>Imported function name to the VA of its import address table slot.</summary>
        public Dictionary<string, uint> Imports { get; } = new Dictionary<string, uint>();
        public IEnumerable<Section> Sections { get { return sections; } }
        public uint ImageBase { get; private set; }
        /// <summary>File offset of the first section header.</summary>
        internal int SectionTable { get; private set; }
        /// <summary>File offset of the optional header.</summary>
        internal int OptionalHeader { get; private set; }
        internal uint ResourceRva { get; private set; }

        private PeFile() { }

        /// <summary>Null when the bytes are not a 32-bit PE file.</summary>
        public static PeFile Read(byte[] image) {
            try {
                return image == null ? null : Parse(image);
            }
            catch (ArgumentException) {
                return null;
            }
        }

        private static PeFile Parse(byte[] b) {
            if (U16(b, 0) != 0x5A4D) return null;
            int pe = (int) U32(b, 0x3C);
            // "PE\0\0", then the file header; the optional header must be the 32-bit one (0x10B).
            if (U32(b, pe) != 0x4550 || U16(b, pe + 24) != 0x10B) return null;
            var file = new PeFile { OptionalHeader = pe + 24, ImageBase = U32(b, pe + 24 + 28) };
            file.SectionTable = pe + 24 + U16(b, pe + 20);
            for (int i = 0; i < U16(b, pe + 6); i++) {
                int at = file.SectionTable + 40 * i;
                file.sections.Add(new Section {
                    Name = Encoding.ASCII.GetString(Slice(b, at, 8)).TrimEnd('\0'),
                    VirtualSize = U32(b, at + 8), VirtualAddress = U32(b, at + 12),
                    RawSize = U32(b, at + 16), Raw = U32(b, at + 20), Characteristics = U32(b, at + 36)
                });
            }
            // Data directories: 1 is the import table, 2 the resource table.
            file.ResourceRva = U32(b, pe + 24 + 96 + 16);
            uint imports = U32(b, pe + 24 + 96 + 8);
            for (long d = imports == 0 ? -1 : file.OffsetAt(imports); d >= 0 && U32(b, (int) d + 12) != 0; d += 20) {
                uint names = U32(b, (int) d), slots = U32(b, (int) d + 16);
                long thunk = file.OffsetAt(names != 0 ? names : slots);
                for (int i = 0; thunk >= 0 && U32(b, (int) thunk + 4 * i) != 0; i++) {
                    uint entry = U32(b, (int) thunk + 4 * i);
                    // The high bit marks an import by ordinal, which has no name.
                    if ((entry & 0x80000000) != 0) continue;
                    string name = CString(b, file.OffsetAt(entry + 2));
                    if (name != null && !file.Imports.ContainsKey(name))
                        file.Imports[name] = file.ImageBase + slots + 4 * (uint) i;
                }
            }
            return file;
        }

        /// <summary>The VA where a file offset is loaded; negative when no section holds it.</summary>
        public long VaAt(long fileOffset) {
            Section s = sections.FirstOrDefault(x => fileOffset >= x.Raw && fileOffset < x.Raw + x.RawSize);
            return s == null ? -1 : ImageBase + s.VirtualAddress + (fileOffset - s.Raw);
        }

        /// <summary>The file offset of an RVA; negative when no section holds it.</summary>
        internal long OffsetAt(uint rva) {
            Section s = sections.FirstOrDefault(x => rva >= x.VirtualAddress && rva < x.VirtualAddress + Math.Max(x.VirtualSize, x.RawSize));
            return s == null || rva - s.VirtualAddress >= s.RawSize ? -1 : s.Raw + rva - s.VirtualAddress;
        }

        internal static int U16(byte[] b, int at) {
            if (at < 0 || at + 2 > b.Length) throw new ArgumentException("PE file ends early.");
            return BitConverter.ToUInt16(b, at);
        }

        internal static uint U32(byte[] b, int at) {
            if (at < 0 || at + 4 > b.Length) throw new ArgumentException("PE file ends early.");
            return BitConverter.ToUInt32(b, at);
        }

        private static byte[] Slice(byte[] b, int at, int length) {
            U16(b, at + length - 2);
            return b.Slice(at, length);
        }

        private static string CString(byte[] b, long at) {
            if (at < 0) return null;
            int end = Array.IndexOf(b, (byte) 0, (int) at);
            return end < 0 ? null : Encoding.ASCII.GetString(b, (int) at, end - (int) at);
        }
    }
}
