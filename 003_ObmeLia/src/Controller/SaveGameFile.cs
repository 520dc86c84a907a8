/*
 * Loads a saved game into an ordered list of blocks, each holding the decoded bytes of one section
 * and the exact bytes it was read from, and writes them back in that order. The nested Parser
 * walks the input in a fixed sequence, reading length-prefixed packed sections and fixed-size raw
 * sections. With no input, the same sequence builds a zero-filled blank. Reads and writes find
 * their block by memory address, while names are edited through three dedicated blocks and an
 * in-memory index. Serialize re-encodes only blocks flagged as changed and emits the rest exactly
 * as stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Ein Spielstand von Anstoss 2 Gold als Liste von Speicherblöcken.
    /// Jeder Block beschreibt, wo er im Speicher des Spiels liegt.
    /// Der Rest der Datei wird unverändert zurückgeschrieben.
    /// </summary>
    internal sealed class SaveGameFile
    {
        public const uint ModuleBase = 0x400000;

        /// <summary>
        /// Upper bound on the name pool size in bytes. It is checked both when Parser reads the
        /// pool length and when AddName grows the pool.
        /// </summary>
        private static readonly int NamePoolCapacity = Settings.NamePoolCapacity;

        private static readonly int NameTableCapacity = Settings.NamePoolTableCapacity;

        /// <summary>
        /// Packed sections are written with a four-byte length prefix and go through SaveGameCodec;
        /// raw sections are copied verbatim with no prefix.
        /// </summary>
        private enum BlockKind
        {
            Packed,
            Raw
        }

        /// <summary>
        /// Address 0 means the section is unmapped, so Covers never matches it. Data holds the
        /// decoded bytes that reads and writes act on; Stored is what Serialize emits while Changed
        /// is false.
        /// </summary>
        private sealed class Block
        {
            public BlockKind Kind;
            public uint      Address;
            public byte[]    Data;
            public byte[]    Stored;
            public bool      Changed;
        }

        /// <summary>
        /// Kept in file order; Serialize depends on this order matching the order in which Parser
        /// read the sections.
        /// </summary>
        private readonly List<Block> blocks = new List<Block>();
        /// <summary>
        /// Byte offset of each name's first character inside the pool, indexed by name number.
        /// </summary>
        private readonly List<int>   nameOffsets = new List<int>();
        /// <summary>
        /// Maps name text to its lowest number; the ordinal comparison means case and accents must
        /// match exactly.
        /// </summary>
        private readonly Dictionary<string, int> nameIndex =
            new Dictionary<string, int>(StringComparer.Ordinal);

        /// <summary>
        /// Assigned by Parser.Run. The count and length blocks each hold one 32-bit integer, and
        /// the pool holds zero-terminated Latin-1 names back to back.
        /// </summary>
        private Block nameCountBlock;
        private Block nameLengthBlock;
        private Block namePoolBlock;

        private SaveGameFile()
        {
        }

        public string Path { get; private set; }

        public bool IsModified { get; private set; }

        public int BlockCount
        {
            get { return blocks.Count; }
        }

        public static SaveGameFile Load(string path)
        {
            SaveGameFile file = Parse(File.ReadAllBytes(path));
            file.Path = path;
            return file;
        }

        public static SaveGameFile Parse(byte[] content)
        {
            var file = new SaveGameFile();
            (new Parser(file, content)).Run();
            // Must run after Run, because it reads the three name blocks that Run assigns.
            file.IndexNames();
            return file;
        }

        internal static SaveGameFile CreateBlank()
        {
            // A null content makes every Parser step create zero-filled blocks instead of reading,
            // so the blank has no names and no optional 3600-byte blocks.
            var file = new SaveGameFile();
            (new Parser(file, null)).Run();
            file.IndexNames();
            return file;
        }

        public bool Contains(uint address, int length)
        {
            return FindBlock(address, length) != null;
        }

        public byte[] Read(uint address, int length)
        {
            // When several blocks cover the range, the last one in file order wins. For example,
            // both blocks mapped at 0x007DCFD0 cover reads there, and the later one is returned.
            Block block = FindBlock(address, length);
            if (block == null)
            {
                throw new ArgumentOutOfRangeException("address",
                    string.Format("Der Spielstand enthält keine Daten bei 0x{0:X} ({1} Byte).", address, length));
            }
            var result = new byte[length];
            // Covers has already ensured that address is at least block.Address, so the offset is
            // non-negative and offset + length stays within Data.
            Array.Copy(block.Data, (int) (address - block.Address), result, 0, length);
            return result;
        }

        public void Write(uint address, byte[] data)
        {
            // Unlike Read, every covering block is updated, so duplicated sections stay equal. A
            // range that straddles two blocks without fitting inside one counts as uncovered and
            // throws.
            bool covered = false;
            foreach (Block block in blocks)
            {
                if (!Covers(block, address, data.Length))
                {
                    continue;
                }
                int offset = (int) (address - block.Address);
                // Comparing first means that writing identical bytes leaves Changed and IsModified
                // untouched, so Serialize keeps the block's original stored bytes.
                bool identical = true;
                for (int index = 0; index < data.Length && identical; index++)
                {
                    identical = block.Data[offset + index] == data[index];
                }
                covered = true;
                if (!identical)
                {
                    Array.Copy(data, 0, block.Data, offset, data.Length);
                    block.Changed = true;
                    IsModified = true;
                }
            }
            if (!covered)
            {
                throw new ArgumentOutOfRangeException("address",
                    string.Format("Der Spielstand enthält keine Daten bei 0x{0:X} ({1} Byte).", address, data.Length));
            }
        }

        public byte ReadByte(uint address)
        {
            return Read(address, 1)[0];
        }

        public short ReadInt16(uint address)
        {
            return BitConverter.ToInt16(Read(address, 2), 0);
        }

        public ushort ReadUInt16(uint address)
        {
            return BitConverter.ToUInt16(Read(address, 2), 0);
        }

        public int ReadInt32(uint address)
        {
            return BitConverter.ToInt32(Read(address, 4), 0);
        }

        public uint ReadUInt32(uint address)
        {
            return BitConverter.ToUInt32(Read(address, 4), 0);
        }

        public string ReadString(uint address, int length)
        {
            byte[] bytes = Read(address, length);
            // Stops at the first zero byte; with none, all length bytes become the string. For
            // example, bytes 41 42 00 43 with length 4 yield "AB".
            int end = Array.IndexOf(bytes, (byte) 0);
            return Latin1.GetString(bytes, 0, end < 0 ? length : end);
        }

        public void WriteByte(uint address, byte value)
        {
            Write(address, new byte[] { value });
        }

        public void WriteInt16(uint address, short value)
        {
            Write(address, BitConverter.GetBytes(value));
        }

        public void WriteUInt16(uint address, ushort value)
        {
            Write(address, BitConverter.GetBytes(value));
        }

        public void WriteInt32(uint address, int value)
        {
            Write(address, BitConverter.GetBytes(value));
        }

        public void WriteUInt32(uint address, uint value)
        {
            Write(address, BitConverter.GetBytes(value));
        }

        public void WriteString(uint address, string value, int fieldLength)
        {
            // The field starts zero-filled and the text is cut to fieldLength - 1 bytes, so at
            // least one zero always follows it. With fieldLength 8, a ten-character value keeps
            // its first seven characters and byte 7 stays zero.
            var bytes = new byte[fieldLength];
            byte[] source = Latin1.GetBytes(value ?? string.Empty);
            Array.Copy(source, bytes, Math.Min(source.Length, fieldLength - 1));
            Write(address, bytes);
        }

        private Block FindBlock(uint address, int length)
        {
            // Searching backwards gives later blocks precedence over earlier ones at the same
            // address.
            for (int index = blocks.Count - 1; index >= 0; index--)
            {
                if (Covers(blocks[index], address, length))
                {
                    return blocks[index];
                }
            }
            return null;
        }

        private static bool Covers(Block block, uint address, int length)
        {
            // Address 0 marks an unmapped block that never matches. The sums use long so that an
            // address near uint.MaxValue plus a length cannot wrap around and pass the check.
            return block.Address != 0
                && address >= block.Address
                && address + (long) length <= block.Address + (long) block.Data.Length;
        }

        public int NameCount
        {
            get { return nameOffsets.Count; }
        }

        public string GetName(int index)
        {
            if (index < 0 || index >= nameOffsets.Count)
            {
                return string.Empty;
            }
            byte[] pool = namePoolBlock.Data;
            int start = nameOffsets[index];
            // A name without a terminating zero runs to the end of the pool.
            int end = Array.IndexOf(pool, (byte) 0, start);
            return Latin1.GetString(pool, start, (end < 0 ? pool.Length : end) - start);
        }

        public int FindName(string name)
        {
            int index;
            // Returns -1 when the name is absent. For text stored twice, it returns the first
            // number IndexNames recorded.
            return nameIndex.TryGetValue(name, out index) ? index : -1;
        }

        /// <summary>
        /// Fügt eine neue Zeichenkette an den Namensbestand an und liefert ihre Nummer.
        /// Ist sie schon vorhanden, wird die bestehende Nummer geliefert; ist kein Platz
        /// mehr frei, -1.
        /// </summary>
        public int AddName(string name)
        {
            int existing = FindName(name);
            if (existing >= 0)
            {
                return existing;
            }
            // The uniqueness check comes first, so a name already present is returned even when
            // the pool is full.
            byte[] entry = Latin1.GetBytes(name);
            byte[] pool = namePoolBlock.Data;
            // Three limits refuse the name: the table capacity, the 16-bit number range, and the
            // pool capacity including the new terminator. For example, a 10-byte pool plus the
            // name "Ab" needs 13 bytes.
            if (nameOffsets.Count >= NameTableCapacity || nameOffsets.Count >= ushort.MaxValue
                || pool.Length + entry.Length + 1 > NamePoolCapacity)
            {
                return -1;
            }
            // The new array starts zeroed, so its last byte serves as the terminator. Continuing
            // the example, "Ab" lands at offset 10 and byte 12 stays zero.
            var grown = new byte[pool.Length + entry.Length + 1];
            Array.Copy(pool, grown, pool.Length);
            Array.Copy(entry, 0, grown, pool.Length, entry.Length);
            // The count and length blocks are rewritten as well so the three stay consistent.
            // Parser sizes the pool from the length block, which in the example now holds 13.
            SetBlockData(namePoolBlock, grown);
            int index = nameOffsets.Count;
            nameOffsets.Add(pool.Length);
            nameIndex[name] = index;
            SetBlockData(nameCountBlock, BitConverter.GetBytes(nameOffsets.Count));
            SetBlockData(nameLengthBlock, BitConverter.GetBytes(grown.Length));
            IsModified = true;
            return index;
        }

        private void SetBlockData(Block block, byte[] data)
        {
            block.Data = data;
            block.Changed = true;
        }

        private void IndexNames()
        {
            // Walks the zero-separated entries in order, numbering them 0, 1, 2 and so on. It
            // stops after the stored count or at the end of the pool, whichever comes first, so a
            // count larger than the pool holds yields fewer names.
            int count = BitConverter.ToInt32(nameCountBlock.Data, 0);
            byte[] pool = namePoolBlock.Data;
            int position = 0;
            int index = 0;
            while (index < count && position < pool.Length)
            {
                nameOffsets.Add(position);
                int end = Array.IndexOf(pool, (byte) 0, position);
                if (end < 0)
                {
                    end = pool.Length;
                }
                string name = Latin1.GetString(pool, position, end - position);
                // Keeps the first number for duplicate text, so FindName and AddName resolve a
                // repeated name to its earliest entry.
                if (!nameIndex.ContainsKey(name))
                {
                    nameIndex[name] = index;
                }
                position = end + 1;
                index++;
            }
        }

        public byte[] Serialize()
        {
            using (var buffer = new MemoryStream())
            {
                foreach (Block block in blocks)
                {
                    // Unchanged blocks are written from Stored as they were read, so an unedited
                    // file is reproduced byte for byte without re-encoding.
                    if (block.Changed)
                    {
                        // Raw blocks get a copy, so later edits to Data cannot alter Stored before
                        // the next Serialize.
                        block.Stored = block.Kind == BlockKind.Packed
                            ? SaveGameCodec.Compress(block.Data)
                            : (byte[]) block.Data.Clone();
                        block.Changed = false;
                    }
                    if (block.Kind == BlockKind.Packed)
                    {
                        // This prefix is what Parser.Packed reads back as the stored length.
                        buffer.Write(BitConverter.GetBytes(block.Stored.Length), 0, 4);
                    }
                    buffer.Write(block.Stored, 0, block.Stored.Length);
                }
                return buffer.ToArray();
            }
        }

        public void Save(string path = null, bool backup = true)
        {
            path = path ?? Path;
            byte[] content = Serialize();
            // Content goes to a temporary file first, so a failure while writing leaves the
            // existing file untouched.
            string temporary = path + ".tmp";
            File.WriteAllBytes(temporary, content);
            if (File.Exists(path))
            {
                if (backup)
                {
                    // Overwrites any earlier backup, so only the state before the latest save is
                    // kept.
                    File.Copy(path, path + ".bak", true);
                }
                // File.Move without an overwrite option throws if the target exists, hence the
                // delete first.
                File.Delete(path);
            }
            File.Move(temporary, path);
            Path = path;
            IsModified = false;
        }

        /// <summary>
        /// Each character maps to exactly one byte, so byte offsets in the pool equal character
        /// counts of the names.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Reads sections strictly in the order given in Run, advancing position past each one.
        /// Inserting, removing or reordering a call shifts every later section and breaks both
        /// parsing and saving.
        /// </summary>
        private sealed class Parser
        {
            private readonly SaveGameFile file;
            private readonly byte[] content;
            private int position;

            public Parser(SaveGameFile file, byte[] content)
            {
                this.file = file;
                this.content = content;
            }

            public void Run()
            {
                Packed(0x00C1FAA8, 52);
                Packed(0x00CA43D0, 340);
                Packed(0x00C1FB28, 144);
                Packed(0x00C1FB0C, 2);
                Packed(0x00C1FB10, 10);
                Packed(0x00826620, 5552);
                Packed(0x00860688, 71408);
                Packed(0x00846880, 69500);
                Packed(0x006C18C0, 4);
                Packed(0x006C18C4, 4);
                Packed(0x00827FE8, 60);
                Packed(0x00846878, 2);
                Packed(0x00860260, 2);
                Packed(0x006AC290, 42);
                Packed(0x006AC2D0, 42);
                Packed(0x0085F340, 12);
                Packed(0x008265D0, 76);
                Packed(0x006C18C8, 76);
                Packed(0x008264B8, 76);
                Packed(0x00827C38, 76);
                Packed(0x006C1918, 76);
                Packed(0x00916678, 3001200);
                Packed(0x00887CA8, 571200);
                Packed(0x00BF3E90, 40560);
                Packed(0x00914F58, 5920);
                Packed(0x007CBBE8, 32968);
                Packed(0x0078BE58, 33170);
                Packed(0x007A4830, 33792);
                Packed(0x007DB790, 6208);
                Packed(0x00793FF0, 67648);
                Packed(0x00CAD2C0, 648);
                Packed(0x007000C0, 1296);
                Packed(0x00878F18, 24000);
                Packed(0x008726B0, 18050);
                Packed(0x0082CBF8, 240);
                Packed(0x00827BD0, 100);
                Packed(0x0087FFA8, 32000);
                Packed(0x00BF31E8, 3232);
                Packed(0x006C1C78, 10);
                Packed(0x00700AA0, 160);
                Packed(0x00700BA8, 128);
                Packed(0x00700C78, 480);
                Packed(0x00702F18, 240);
                Packed(0x00703068, 76);
                Packed(0x00702A00, 76);
                Packed(0x00703010, 76);
                Packed(0x007008D0, 304);
                Packed(0x00700630, 20);
                // Two identical groups of unmapped sections follow each other, each ending with a
                // 12-byte raw chunk.
                for (int copy = 0; copy < 2; copy++)
                {
                    Packed(0, 2100);
                    Packed(0, 432);
                    Packed(0, 720);
                    Raw(0, 12);
                }
                Packed(0x007027F8, 434);
                Packed(0x00702A50, 1218);
                Packed(0x00700648, 644);
                Packed(0x00700E58, 14);
                Packed(0x007030B8, 14);
                Packed(0x00C1FD70, 4410);
                Packed(0x00C1FC08, 350);
                Packed(0x00C20EB0, 420);
                Packed(0x00828028, 19200);
                Packed(0x0085DD60, 5600);
                Packed(0x0082CCE8, 6000);
                Packed(0x00C22340, 420);
                Packed(0x00C22198, 420);
                Packed(0x009133E8, 2410);
                Packed(0x0085FF18, 840);
                Packed(0x00876D38, 400);
                Packed(0x00876FB0, 7800);
                Packed(0x00CA2280, 7008);
                Packed(0x00CA96C8, 14404);
                Packed(0x00CACF10, 122);
                Packed(0x0077D970, 3200);
                // These three steps must stay in this order, because the value in the length block
                // sizes the pool read next.
                file.nameCountBlock = Packed(0, 4);
                file.nameLengthBlock = Packed(0, 4);
                int poolLength = BitConverter.ToInt32(file.nameLengthBlock.Data, 0);
                // A negative or oversized length stops parsing before a pool of that size is
                // allocated or read.
                if (poolLength < 0 || poolLength > NamePoolCapacity)
                {
                    throw new InvalidDataException("Der Namensbestand des Spielstands ist beschädigt.");
                }
                file.namePoolBlock = Packed(0, poolLength);
                Packed(0x00C1BAB0, 338);
                Packed(0x00782F18, 282);
                Packed(0x00783038, 282);
                Packed(0x00782B28, 1004);
                Packed(0x00872100, 16);
                // Both values are consumed even when not needed, which keeps position aligned. If
                // the first is non-zero, extra + 1 blocks of 3600 bytes follow: values 1 and 2
                // give three blocks, and a negative second value gives none.
                short material = BitConverter.ToInt16(Raw(0, 2).Data, 0);
                short extra = BitConverter.ToInt16(Raw(0, 2).Data, 0);
                if (material != 0)
                {
                    for (int block = 0; block <= extra; block++)
                    {
                        Raw(0, 3600);
                    }
                }
                Packed(0x007DA7D0, 4000);
                Packed(0x00913E00, 4422);
                Packed(0x007CB5A8, 1600);
                Packed(0x00C9DCB8, 840);
                Packed(0x00827FD8, 4);
                Packed(0x007828C8, 572);
                Packed(0x00C21B70, 660);
                Packed(0x00878E30, 226);
                Packed(0x00876EC8, 226);
                Packed(0x007AE160, 7040);
                Packed(0x007DD1C0, 144704);
                Packed(0x007D3CB0, 2080);
                Packed(0x007DCFD0, 488);
                Packed(0x00C1DAB8, 32);
                Packed(0x0087FD20, 292);
                Packed(0x0087F7B8, 1168);
                Packed(0x0087FC48, 210);
                Packed(0x006FC910, 300);
                // Repeats the mapped range of an earlier block; FindBlock prefers this later one,
                // while Write updates both.
                Packed(0x007DCFD0, 488);
                Packed(0x0087FF70, 50);
                Packed(0x00807E20, 71896);
                Raw(0x00C21060, 10);
                Packed(0x008256C0, 752);
                Packed(0x00C1BD08, 7600);
                Packed(0x00800750, 30000);
                Packed(0x00819700, 38400);
                Raw(0, 2);
                Raw(0x00700C28, 80);
                Raw(0x00785968, 7056);
                Raw(0x007ACC30, 1408);
                Packed(0x00703D78, 502);
                Raw(0, 160);
                Raw(0x00C9E030, 3610);
                Raw(0x00C9F138, 3610);
                Raw(0x00C9EE50, 722);

                // Trailing bytes after the last section make the input invalid, just as running
                // out of data earlier does.
                if (content != null && position != content.Length)
                {
                    throw new InvalidDataException("Die Datei ist kein Spielstand von Anstoss 2 Gold (unerwartetes Dateiende).");
                }
            }

            private Block Packed(uint address, int size)
            {
                if (content == null)
                {
                    // Stored stays null and Changed is set, so Serialize encodes the zeroed data
                    // on the first save.
                    Block created = Add(BlockKind.Packed, address, new byte[size], null);
                    created.Changed = true;
                    return created;
                }
                if (position + 4 > content.Length)
                {
                    throw NotASavegame();
                }
                int stored = BitConverter.ToInt32(content, position);
                // The stored bytes must hold at least the four-byte size word checked below and
                // must fit in the remaining input.
                if (stored < 4 || position + 4 + stored > content.Length)
                {
                    throw NotASavegame();
                }
                var bytes = new byte[stored];
                Array.Copy(content, position + 4, bytes, 0, stored);
                position += 4 + stored;
                // The leading word of the stored bytes must equal the expected decoded size or its
                // negation. For a 52-byte section, either 52 or -52 passes; anything else rejects
                // the file.
                int expected = BitConverter.ToInt32(bytes, 0);
                if (expected != size && expected != -size)
                {
                    throw NotASavegame();
                }
                return Add(BlockKind.Packed, address, SaveGameCodec.Decompress(bytes), bytes);
            }

            private Block Raw(uint address, int size)
            {
                if (content == null)
                {
                    // Blank raw blocks get separate zero arrays for Data and Stored and are not
                    // marked changed, since writing Stored already yields the zeros.
                    return Add(BlockKind.Raw, address, new byte[size], new byte[size]);
                }
                if (position + size > content.Length)
                {
                    throw NotASavegame();
                }
                var bytes = new byte[size];
                Array.Copy(content, position, bytes, 0, size);
                position += size;
                // Data and Stored are distinct arrays, so edits to Data leave the original bytes
                // intact until the block is marked changed.
                return Add(BlockKind.Raw, address, bytes, (byte[]) bytes.Clone());
            }

            private Block Add(BlockKind kind, uint address, byte[] data, byte[] stored)
            {
                var block = new Block { Kind = kind, Address = address, Data = data, Stored = stored };
                file.blocks.Add(block);
                return block;
            }

            private static InvalidDataException NotASavegame()
            {
                return new InvalidDataException("Die Datei ist kein Spielstand von Anstoss 2 Gold.");
            }
        }
    }
}
