using AnstossTrainer.Shared;
using ObmeLia.Model;
using System;

namespace ObmeLia.Controller
{
    /// <summary>
    /// The game's transfer list: two bytes with the entry count, then the entries,
    /// each pointing at a player by 16-bit record id and carrying the listing details.
    /// An entry holds the player id, the club, position and level, the date the
    /// listing went on and a rating.
    /// </summary>
    internal static class TransferList
    {
        private const int MaxPlayerId = 15000;
        /// <summary>
        /// The rating the tool's own listings carry.
        /// </summary>
        private const short ListingRating = 100;

        /// <summary>
        /// Adds the player to the transfer list if it is not listed already and there
        /// is room for another entry. Returns whether an entry was written.
        /// </summary>
        internal static bool Add(ProcessMemory memory, FixedAddresses fixedAddresses, Player player)
        {
            // Player ids above the limit are refused before any memory is read.
            if (fixedAddresses == null || player.NameRecordId > MaxPlayerId) return false;
            uint list = fixedAddresses.Runtime(memory, Settings.TransferListOffset);
            byte[] countBytes = memory.ReadBytesAtAddress(list, 2);
            byte[] dateBytes = memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, Settings.GlobalCounterOffset), 2);
            if (countBytes == null || dateBytes == null) return false;
            short count = BitConverter.ToInt16(countBytes, 0);
            // A negative count, or one at capacity, leaves no valid place for a new entry.
            if (count < 0 || count >= Settings.TransferListCapacity) return false;
            // All existing entries in one read.
            uint entries = list + Settings.TransferListEntriesOffset;
            int stride = (int)Settings.TransferListEntryStride;
            // With no entries, nothing is read.
            byte[] existing = count > 0 ? memory.ReadBytesAtAddress(entries, count * stride) : new byte[0];
            if (existing == null) return false;
            for (int i = 0; i < count; i++)
            {
                // Only the first two bytes of each entry, the player id, are compared for a
                // duplicate.
                if (BitConverter.ToUInt16(existing, i * stride) == player.NameRecordId) return false;
            }
            byte[] entry = new byte[stride];
            Array.Copy(BitConverter.GetBytes(player.NameRecordId), 0, entry, 0, 2);
            entry[2] = (byte)player.ClubCountry;
            Array.Copy(BitConverter.GetBytes(player.ClubId), 0, entry, 4, 2);
            entry[6] = (byte)player.Position;
            entry[7] = player.Level;
            // The date is copied as the raw two bytes of the global counter.
            Array.Copy(dateBytes, 0, entry, 8, 2);
            entry[10] = 1;
            entry[11] = 1;
            Array.Copy(BitConverter.GetBytes(ListingRating), 0, entry, 12, 2);
            // The entry is written before the count is raised, so the count never covers an entry
            // that is not yet written. With count 5, the entry goes to index 5 and the count
            // becomes 6.
            memory.WriteBytesAtAddress(entries + (uint)(count * stride), entry);
            memory.WriteBytesAtAddress(list, BitConverter.GetBytes((short)(count + 1)));
            Logger.Debug($"TransferList: put player {player.NameRecordId} on (entry {count}).");
            return true;
        }

        /// <summary>
        /// Takes the player off the transfer list, closing the gap so the game never
        /// meets an empty entry in the middle. Returns whether the player was listed.
        /// </summary>
        internal static bool Remove(ProcessMemory memory, FixedAddresses fixedAddresses, ushort playerId)
        {
            if (fixedAddresses == null) return false;
            uint list = fixedAddresses.Runtime(memory, Settings.TransferListOffset);
            byte[] countBytes = memory.ReadBytesAtAddress(list, 2);
            if (countBytes == null) return false;
            short count = BitConverter.ToInt16(countBytes, 0);
            // An empty list, or a count above capacity, removes nothing.
            if (count <= 0 || count > Settings.TransferListCapacity) return false;
            uint entries = list + Settings.TransferListEntriesOffset;
            int stride = (int)Settings.TransferListEntryStride;
            byte[] all = memory.ReadBytesAtAddress(entries, count * stride);
            if (all == null) return false;
            for (int i = 0; i < count; i++)
            {
                if (BitConverter.ToUInt16(all, i * stride) != playerId) continue;
                // With count 5 and i = 1, the three entries after it move down one place. The old
                // last entry stays in memory but lies past the new count.
                int tail = (count - i - 1) * stride;
                if (tail > 0)
                {
                    byte[] rest = new byte[tail];
                    Array.Copy(all, (i + 1) * stride, rest, 0, tail);
                    memory.WriteBytesAtAddress(entries + (uint)(i * stride), rest);
                }
                // Only the first matching entry is removed.
                memory.WriteBytesAtAddress(list, BitConverter.GetBytes((short)(count - 1)));
                Logger.Debug($"TransferList: took player {playerId} off (entry {i} of {count}).");
                return true;
            }
            return false;
        }
    }
}
