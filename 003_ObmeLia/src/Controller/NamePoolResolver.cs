using System;
using System.Text;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Maps players' name indices to strings in the game's name pool. With bookkeeping known it
    /// uses the pool's address table; otherwise it walks the null-terminated strings from the pool
    /// start.
    /// </summary>
    public class NamePoolResolver
    {
        private const int FirstnameIndexOffset = 0;
        private const int LastnameIndexOffset = 2;

        /// <summary>Player-record offset 0x4 holds the record's own player id.</summary>
        private const int SelfReferenceOffset = 4;

        private readonly AnstossTrainer.Shared.ProcessMemory memory;
        private readonly PlayerRecordResolver records;
        private readonly uint? poolPointerOffset;

        private readonly bool hasPoolBookkeeping;
        /// <summary>
        /// Added to the table, count and end-pointer offsets; 0 when the shift is unknown.
        /// </summary>
        private readonly uint poolBookkeepingShift;

        private const int MaxNameLength = 32;
        private const int InitialScanBufferSize = 0x10000;
        private const int MaxScanBufferSize = 0x800000;

        public NamePoolResolver(AnstossTrainer.Shared.ProcessMemory memory)
            : this(memory, memory.Layout)
        {
        }

        public NamePoolResolver(AnstossTrainer.Shared.ProcessMemory memory, PersistentLayout layout)
        {
            this.memory = memory;
            records = new PlayerRecordResolver(memory, layout);
            poolPointerOffset = layout.NamePoolPointerOffset;
            uint? bookkeepingShift = FixedAddresses.RuntimeShiftFor(memory, layout);
            // Appending and table lookups need both the shift and the pool pointer.
            hasPoolBookkeeping = bookkeepingShift.HasValue && poolPointerOffset.HasValue;
            poolBookkeepingShift = bookkeepingShift ?? 0;
        }

        /// <summary>
        /// True when the pool's bookkeeping is known, so that new names can be appended.
        /// </summary>
        public bool CanAppend
        {
            get { return hasPoolBookkeeping; }
        }

        /// <summary>
        /// Adds a name to the end of the pool and hands back its index. When normalizing changed the name,
        /// an entry already holding the normalized name is reused instead.
        /// </summary>
        /// <returns>The pool index, or null when the pool is full or its bookkeeping can't be read - callers fall back to whatever lookup they'd done anyway.</returns>
        public ushort? AppendName(string value, Encoding encoding)
        {
            if (!hasPoolBookkeeping) return null;
            string normalized = NormalizeLikeGame(value);
            if (normalized.Length == 0) return null;
            // Only a changed name is looked up first; a name that normalizing leaves as is gets
            // appended even when the pool already holds it.
            if (normalized != value)
            {
                ushort? existing = FindIndexOf(normalized, encoding);
                if (existing.HasValue) return existing;
            }

            uint? start = ReadPoolBase();
            uint? end = ReadUInt32(EndPointerOffset);
            ushort? count = ReadUInt16(CountOffset);
            // An end below the start means the bookkeeping can't be trusted, so nothing is
            // written.
            if (!start.HasValue || !end.HasValue || !count.HasValue || end.Value < start.Value) return null;

            // The terminating zero keeps the entry shaped like the others and counts towards the
            // capacity.
            byte[] bytes = encoding.GetBytes(normalized + "\0");
            // Computed in long so the sum can't wrap; with 0x100 bytes used, a 5-letter name needs
            // 6 more bytes.
            if ((long)(end.Value - start.Value) + bytes.Length > Settings.NamePoolCapacity)
            {
                Logger.Warn($"AppendName: name pool full (0x{end.Value - start.Value:X} of 0x{Settings.NamePoolCapacity:X} bytes used) - \"{normalized}\" not added.");
                return null;
            }
            if (count.Value >= Settings.NamePoolTableCapacity)
            {
                Logger.Warn($"AppendName: name table full ({count.Value} of {Settings.NamePoolTableCapacity} entries) - \"{normalized}\" not added.");
                return null;
            }

            // String first, then its table entry, then the count that makes the entry reachable,
            // then the end pointer, so a raised count never points at an unwritten entry. The old
            // count is the new index.
            memory.WriteBytesAtAddress(end.Value, bytes);
            memory.WriteBytesAtAddress(TableEntryAddress(count.Value), BitConverter.GetBytes(end.Value));
            memory.WriteBytesAtAddress(memory.ModuleBase + CountOffset, BitConverter.GetBytes((ushort)(count.Value + 1)));
            memory.WriteBytesAtAddress(memory.ModuleBase + EndPointerOffset, BitConverter.GetBytes(end.Value + (uint)bytes.Length));
            Logger.Debug($"AppendName: added \"{normalized}\" as pool index {count.Value} at 0x{end.Value:X}.");
            return count.Value;
        }

        /// <summary>Skips leading blanks and control characters, stops at the first control character and drops trailing blanks.</summary>
        internal static string NormalizeLikeGame(string value)
        {
            if (value == null) return string.Empty;
            int from = 0;
            while (from < value.Length && value[from] <= ' ') from++;
            int to = from;
            while (to < value.Length && value[to] >= ' ') to++;
            return value.Substring(from, to - from).TrimEnd(' ');
        }

        /// <summary>Runtime address of a pool table entry, shifted like the rest of the pool bookkeeping.</summary>
        private uint TableEntryAddress(ushort index)
        {
            // Four bytes per entry: index 3 sits 12 bytes after the table start.
            return memory.ModuleBase + Settings.NamePoolTableOffset + poolBookkeepingShift + index * 4u;
        }

        private uint CountOffset { get { return Settings.NamePoolCountOffset + poolBookkeepingShift; } }
        private uint EndPointerOffset { get { return Settings.NamePoolEndPointerOffset + poolBookkeepingShift; } }

        private uint? ReadUInt32(uint moduleOffset)
        {
            byte[] bytes = memory.ReadBytesAtAddress(memory.ModuleBase + moduleOffset, 4);
            return bytes != null ? BitConverter.ToUInt32(bytes, 0) : (uint?)null;
        }

        private ushort? ReadUInt16(uint moduleOffset)
        {
            byte[] bytes = memory.ReadBytesAtAddress(memory.ModuleBase + moduleOffset, 2);
            return bytes != null ? BitConverter.ToUInt16(bytes, 0) : (ushort?)null;
        }

        /// <summary>Resolves an index through the pool's own address table instead of scanning the pool for it.</summary>
        private uint? ResolveViaTable(int index)
        {
            ushort? count = ReadUInt16(CountOffset);
            // Indices at or past the count resolve to null, so an entry not yet counted is never
            // followed.
            if (!count.HasValue || index >= count.Value) return null;
            byte[] bytes = memory.ReadBytesAtAddress(TableEntryAddress((ushort)index), 4);
            if (bytes == null) return null;
            uint address = BitConverter.ToUInt32(bytes, 0);
            // Addresses below 0x10000 are treated as unset, the same bound ReadPoolBase uses.
            return address >= 0x10000u ? address : (uint?)null;
        }

        public uint? ResolveFirstnameAddress(ushort playerId)
        {
            return Resolve(playerId, FirstnameIndexOffset);
        }

        public uint? ResolveLastnameAddress(ushort playerId)
        {
            return Resolve(playerId, LastnameIndexOffset);
        }

        /// <summary>Points a player's firstname at an index your code has just written the string for.</summary>
        public void RepointFirstname(ushort playerId, ushort index)
        {
            Repoint(playerId, FirstnameIndexOffset, index);
        }

        public void RepointLastname(ushort playerId, ushort index)
        {
            Repoint(playerId, LastnameIndexOffset, index);
        }

        /// <summary>Finds a string anywhere in the running pool, returning its index rather than its address.</summary>
        /// <remarks>
        /// The pool is read in a growing window, so a pool larger than the first read is still searched.
        /// </remarks>
        public ushort? FindIndexOf(string value, Encoding encoding)
        {
            if (string.IsNullOrEmpty(value)) return null;
            uint? start = ReadPoolBase();
            if (!start.HasValue) return null;
            byte[] target = encoding.GetBytes(value);

            // The window doubles from 0x10000 to 0x800000 bytes, at most eight reads.
            for (int size = InitialScanBufferSize; size <= MaxScanBufferSize; size *= 2)
            {
                byte[] pool = memory.ReadBytesAtAddress(start.Value, size);
                if (pool == null) return null;

                // Walks up to 65,536 indices, each a null-terminated string.
                int at = 0;
                bool entryCrossesNextBoundary = false;
                // Bounded to the ushort range because the match is returned as a ushort index.
                for (int index = 0; index <= ushort.MaxValue; index++)
                {
                    // No terminator left in the window means the entry runs past it; a bigger
                    // window is read.
                    int end = Array.IndexOf<byte>(pool, 0, at);
                    if (end < 0)
                    {
                        entryCrossesNextBoundary = true;
                        break;
                    }
                    for (int i = at; i < end; i++)
                        if (pool[i] < ' ') return null; // a control byte: a pool entry only ever holds text
                    // The length test comes first; target carries no terminator, so only an
                    // exact-length entry can match.
                    if (end - at == target.Length && SequenceEqualAt(pool, at, target))
                        return (ushort)index;
                    at = end + 1;
                }
                // Every index was walked without a match; only a buffer that ran out first is retried with a bigger window.
                if (!entryCrossesNextBoundary) return null;
            }
            return null;
        }

        /// <summary>A player's current firstname index, or null when it can't be read.</summary>
        public ushort? ReadFirstnameIndex(ushort playerId)
        {
            return ReadIndex(playerId, FirstnameIndexOffset);
        }

        public ushort? ReadLastnameIndex(ushort playerId)
        {
            return ReadIndex(playerId, LastnameIndexOffset);
        }

        /// <summary>
        /// How many player records currently point a name-pool index at <paramref name="poolIndex"/>.
        /// </summary>
        /// <remarks>
        /// Null marks "can't say" rather than zero.
        /// </remarks>
        public int? CountReferences(ushort poolIndex)
        {
            if (!records.IsAvailable) return null;
            uint tableAddress = records.GetFieldAddress(0, 0);
            // The read stops at the module's end and at 65,536 records, whichever comes first.
            long available = Math.Min((long)memory.ModuleBase + memory.ModuleSize - tableAddress, 0x10000L * Settings.PlayerRecordStride);
            if (available < Settings.PlayerRecordStride) return null;
            byte[] table = memory.ReadBytesAtAddress(tableAddress, (int)available);
            if (table == null) return null;
            int referenced = 0;
            // Only records whose own id at offset 0x4 matches their position are counted.
            for (int id = 0; (id + 1) * Settings.PlayerRecordStride <= table.Length; id++)
            {
                int at = id * (int)Settings.PlayerRecordStride;
                if (BitConverter.ToUInt16(table, at + SelfReferenceOffset) != id) continue;
                // A record using the index for both firstname and lastname is counted twice.
                if (BitConverter.ToUInt16(table, at + FirstnameIndexOffset) == poolIndex) referenced++;
                if (BitConverter.ToUInt16(table, at + LastnameIndexOffset) == poolIndex) referenced++;
            }
            return referenced;
        }

        private ushort? ReadIndex(ushort playerId, int indexFieldOffset)
        {
            if (!records.IsAvailable) return null;
            byte[] bytes = memory.ReadBytesAtAddress(records.GetFieldAddress(playerId, (uint)indexFieldOffset), 2);
            return bytes != null ? BitConverter.ToUInt16(bytes, 0) : (ushort?)null;
        }

        private static bool SequenceEqualAt(byte[] buffer, int offset, byte[] target)
        {
            for (int j = 0; j < target.Length; j++)
                if (buffer[offset + j] != target[j]) return false;
            return true;
        }

        private void Repoint(ushort playerId, int indexFieldOffset, ushort index)
        {
            memory.WriteBytesAtAddress(records.GetFieldAddress(playerId, (uint)indexFieldOffset), BitConverter.GetBytes(index));
        }

        private uint? ReadPoolBase()
        {
            if (!poolPointerOffset.HasValue) return null;
            byte[] bytes = memory.ReadBytesAtAddress(memory.ModuleBase + poolPointerOffset.Value, 4);
            if (bytes == null) return null;
            uint start = BitConverter.ToUInt32(bytes, 0);
            return start >= 0x10000u ? start : (uint?)null;
        }

        private uint? Resolve(ushort playerId, int indexFieldOffset)
        {
            if (!records.IsAvailable || !poolPointerOffset.HasValue) return null;

            uint indexAddress = records.GetFieldAddress(playerId, (uint)indexFieldOffset);
            byte[] indexBytes = memory.ReadBytesAtAddress(indexAddress, 2);
            if (indexBytes == null) return null;

            return ResolveIndex(BitConverter.ToUInt16(indexBytes, 0));
        }

        /// <summary>The string a name-pool index currently holds, or null when the pool can't be navigated or the name is empty.</summary>
        public string ReadName(ushort index, Encoding encoding)
        {
            if (!poolPointerOffset.HasValue) return null;
            uint? start = ResolveIndex(index);
            // At most 32 bytes are read for a name.
            string name = start.HasValue ? memory.ReadStringAtAddress(start.Value, MaxNameLength, encoding) : null;
            return !string.IsNullOrEmpty(name) ? name : null;
        }

        /// <summary>Address of a name-pool index's string - via the pool's own address table when the bookkeeping is known, by walking from the pool's start otherwise.</summary>
        private uint? ResolveIndex(int targetIndex)
        {
            // With bookkeeping known there is no fallback to walking the pool when the table
            // lookup fails.
            if (hasPoolBookkeeping) return ResolveViaTable(targetIndex);

            uint? start = ReadPoolBase();
            if (!start.HasValue) return null;

            for (int size = InitialScanBufferSize; size <= MaxScanBufferSize; size *= 2)
            {
                byte[] pool = memory.ReadBytesAtAddress(start.Value, size);
                if (pool == null) return null;

                int offset = 0;
                bool windowTooSmall = false;
                // Index n starts after the nth terminator; index 0 is the pool start itself.
                for (int i = 0; i < targetIndex; i++)
                {
                    int separatorAt = Array.IndexOf<byte>(pool, 0, offset);
                    if (separatorAt < 0)
                    {
                        // Set when the window holds too few terminators; the outer loop then reads
                        // a larger window.
                        windowTooSmall = true;
                        break;
                    }
                    offset = separatorAt + 1;
                }

                if (!windowTooSmall) return start.Value + (uint)offset;
            }
            // Null once even the largest window can't reach the index.
            return null;
        }
    }
}
