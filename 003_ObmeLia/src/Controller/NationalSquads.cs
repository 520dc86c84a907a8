/*
 * Reads a national team's squad from a club record found by country in a fixed table, turns player
 * ids into display members through the player table and the name pool, and writes a new squad
 * back. SquadIds yields the stored ids and Members maps ids to Member objects.
 * PlayersOfNationality scans the whole player table for candidates. Write checks the country, the
 * squad size and whether the game holds a working copy before it overwrites the squad array and
 * count. Each call builds its own NamePoolResolver and reads the current year afresh, so no state
 * is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObmeLia.Model;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Reads and writes the squads of the national teams, which are kept as
    /// club records in a table indexed by country. A squad is only written
    /// while the game has no working copy of that record.
    /// </summary>
    internal static class NationalSquads
    {
        /// <summary>
        /// Only Written means memory was changed; Fetched, TooMany and NotSupported return before
        /// any write.
        /// </summary>
        internal enum WriteResult { Written, Fetched, TooMany, NotSupported }

        internal sealed class Member
        {
            public ushort Id { get; set; }
            public string Name { get; set; }
            public PlayerEnums.Position Position { get; set; }

            /// <summary>
            /// The raw level byte from the record; PlayersOfNationality sorts on it, highest first.
            /// </summary>
            public byte Level { get; set; }

            /// <summary>null where the current year can't be read.</summary>
            public int? Age { get; set; }

            public string Text { get { return ToString(); } }
            public override string ToString()
            {
                // Gives "Name (Position, 7, 24 J.)" when the age is known and "Name (Position, 7)"
                // when it isn't.
                return $"{Name} ({Position}, {Level}" + (Age.HasValue ? $", {Age} J.)" : ")");
            }
        }

        /// <summary>The squad, as player ids in order.</summary>
        internal static List<ushort> SquadIds(ProcessMemory memory, FixedAddresses fixedAddresses, PlayerEnums.Country country)
        {
            var ids = new List<ushort>();
            if (fixedAddresses == null || !IsCountry(country)) return ids;
            uint record = RecordAddress(memory, fixedAddresses, country);
            byte[] countBytes = memory.ReadBytesAtAddress(record + Settings.ClubRecordSquadCountOffset, 2);
            if (countBytes == null) return ids;
            // The count is read as a signed 16-bit value and clamped, so a stored 0xFFFF (-1)
            // becomes 0 and anything above NationalTeamSquadCapacity is cut to that capacity.
            int count = Math.Max(0, Math.Min(BitConverter.ToInt16(countBytes, 0), Settings.NationalTeamSquadCapacity));
            // A count of 0 skips the read, and the empty array makes the loop add nothing.
            byte[] squad = count > 0 ? memory.ReadBytesAtAddress(record + Settings.ClubRecordSquadOffset, count * 2) : new byte[0];
            if (squad == null) return ids;
            for (int i = 0; i < count; i++) ids.Add(BitConverter.ToUInt16(squad, i * 2));
            return ids;
        }

        internal static bool IsFetched(ProcessMemory memory, FixedAddresses fixedAddresses, PlayerEnums.Country country)
        {
            // A country counts as fetched as soon as ClubRecords reports at least one working copy
            // of the national-team club id for it.
            return ClubRecords.WorkingCopies(memory, fixedAddresses, country, Settings.NationalTeamClubId).Count > 0;
        }

        internal static WriteResult Write(ProcessMemory memory, FixedAddresses fixedAddresses,
            PlayerEnums.Country country, IList<Member> squad)
        {
            // The checks run in a fixed order: an unsupported country is reported before an
            // oversized squad, which is reported before a fetched one.
            if (fixedAddresses == null || !IsCountry(country))
                return WriteResult.NotSupported;
            if (squad.Count > Settings.NationalTeamSquadCapacity)
                return WriteResult.TooMany;
            if (IsFetched(memory, fixedAddresses, country))
                return WriteResult.Fetched;

            // The buffer always spans the full capacity, so slots past squad.Count are written as
            // zero ids and clear any longer squad stored before.
            var squadBytes = new byte[Settings.NationalTeamSquadCapacity * 2]; // remainder stays 0
            int at = 0;
            // Sorted by position byte, ascending; OrderBy is stable, so players with the same
            // position keep the order they were passed in.
            foreach (Member p in squad.OrderBy(m => (byte)m.Position))
                BitConverter.GetBytes(p.Id).CopyTo(squadBytes, 2 * at++);

            uint record = RecordAddress(memory, fixedAddresses, country);
            memory.WriteBytesAtAddress(record + Settings.ClubRecordSquadOffset, squadBytes);
            // Stored as a signed 16-bit count, matching the ToInt16 read in SquadIds.
            memory.WriteBytesAtAddress(record + Settings.ClubRecordSquadCountOffset, BitConverter.GetBytes((short)squad.Count));
            Logger.Debug($"National squad of {country}: wrote {squad.Count} players.");
            return WriteResult.Written;
        }

        /// <summary>
        /// Every player in the player table with this nationality (the top bit of
        /// the nationality byte masked off), strongest first, then by name.
        /// </summary>
        internal static List<Member> PlayersOfNationality(ProcessMemory memory, FixedAddresses fixedAddresses, PlayerEnums.Country country)
        {
            var result = new List<Member>();
            if (fixedAddresses == null || !IsCountry(country)) return result;

            uint table = fixedAddresses.Runtime(memory, Settings.PlayerRecordTableOffset);
            int? year = CurrentYear(memory, fixedAddresses);
            var namePool = new NamePoolResolver(memory);
            // The table is read in chunks of 400 records, and a chunk that can't be read is
            // skipped, so its players are silently missing from the result.
            const int scanChunkRecords = 400;
            for (int i = 0; i < Settings.PlayerRecordCapacity; i += scanChunkRecords)
            {
                int count = Math.Min(scanChunkRecords, Settings.PlayerRecordCapacity - i);
                byte[] records = memory.ReadBytesAtAddress(table + (uint)i * Settings.PlayerRecordStride,
                    count * (int)Settings.PlayerRecordStride);
                if (records == null) continue;
                for (int j = 0; j < count; j++)
                {
                    int at = j * (int)Settings.PlayerRecordStride;
                    // A record whose first two 16-bit words, the firstname and lastname indices,
                    // are both zero is treated as empty.
                    if (BitConverter.ToUInt16(records, at) == 0 && BitConverter.ToUInt16(records, at + 2) == 0) continue;
                    // The top bit is masked off, so a nationality byte of 0x85 matches country 5.
                    if ((records[at + Settings.PlayerRecordNationalityOffset] & 0x7F) != (byte)country) continue;
                    // The player id is the record's position in the table, i + j.
                    result.Add(ToMember(memory, namePool, (ushort)(i + j), records, at, year));
                }
            }
            return result.OrderByDescending(p => p.Level).ThenBy(p => p.Name).ToList();
        }

        /// <summary>The squad in the given order, for the display.</summary>
        internal static List<Member> Members(ProcessMemory memory, FixedAddresses fixedAddresses, IEnumerable<ushort> ids)
        {
            var result = new List<Member>();
            if (fixedAddresses == null) return result;
            int? year = CurrentYear(memory, fixedAddresses);
            var namePool = new NamePoolResolver(memory);
            uint table = fixedAddresses.Runtime(memory, Settings.PlayerRecordTableOffset);
            foreach (ushort id in ids)
            {
                // Ids at or past PlayerRecordCapacity, and records that can't be read, are
                // dropped, so the result can be shorter than ids.
                byte[] record = id < Settings.PlayerRecordCapacity
                    ? memory.ReadBytesAtAddress(table + (uint)id * Settings.PlayerRecordStride, (int)Settings.PlayerRecordStride)
                    : null;
                // The buffer holds just this one record, so its fields start at offset 0.
                if (record != null) result.Add(ToMember(memory, namePool, id, record, 0, year));
            }
            return result;
        }

        private static Member ToMember(ProcessMemory memory, NamePoolResolver namePool, ushort id,
            byte[] records, int at, int? year)
        {
            var latin1 = System.Text.Encoding.GetEncoding("iso-8859-1");
            // The names are resolved through the name pool from live memory, not from the records
            // buffer passed in.
            uint? firstAddress = namePool.ResolveFirstnameAddress(id);
            uint? lastAddress = namePool.ResolveLastnameAddress(id);
            string first = firstAddress.HasValue ? memory.ReadStringAtAddress(firstAddress.Value, 32, latin1) : "";
            string last = lastAddress.HasValue ? memory.ReadStringAtAddress(lastAddress.Value, 32, latin1) : "";
            // Trim removes the joining space when one part is empty; if both are empty the member
            // is named "Spieler {id}".
            string name = (first + " " + last).Trim();
            // Age is the current year minus the record's 16-bit age field, for example 100 - 78 =
            // 22; without a readable year it stays null.
            return new Member
            {
                Id = id,
                Name = name.Length > 0 ? name : $"Spieler {id}",
                Position = (PlayerEnums.Position)records[at + Settings.PlayerRecordPositionOffset],
                Level = records[at + Settings.PlayerRecordLevelOffset],
                Age = year.HasValue ? year.Value - BitConverter.ToUInt16(records, at + (int)Settings.PlayerRecordAgeOffset) : (int?)null
            };
        }

        private static int? CurrentYear(ProcessMemory memory, FixedAddresses fixedAddresses)
        {
            byte[] bytes = memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, Settings.AgeReferenceYearOffset), 2);
            return bytes != null ? BitConverter.ToUInt16(bytes, 0) : (int?)null;
        }

        private static bool IsCountry(PlayerEnums.Country country)
        {
            // Zero and byte values not defined in the enum are rejected, so RecordAddress never
            // uses table slot 0 or an unknown country.
            return (byte)country != 0 && Enum.IsDefined(typeof(PlayerEnums.Country), country);
        }

        private static uint RecordAddress(ProcessMemory memory, FixedAddresses fixedAddresses, PlayerEnums.Country country)
        {
            // For example, country byte 3 gives the table base plus three times ClubRecordStride.
            return fixedAddresses.Runtime(memory, Settings.NationalTeamRecordTableOffset) + (byte)country * Settings.ClubRecordStride;
        }
    }
}
