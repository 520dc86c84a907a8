using ObmeLia.Model;
using AnstossTrainer.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using Country = ObmeLia.Model.PlayerEnums.Country;

namespace ObmeLia.Controller
{
    /// <summary>
    /// The game's live match of a club during a match day: the match structure with the
    /// home and away team sides, the match clock, the tactics and the club's line-up
    /// and bench.
    /// </summary>
    internal sealed class LiveMatch
    {
        /// <summary>The away team side's offset inside the match structure (the home side starts at offset zero).</summary>
        private const uint AwayShift = 232;
        /// <summary>
        /// These offsets are relative to the start of a team side, not of the match structure.
        /// </summary>
        private const uint AttitudeOffset = 132;
        private const uint HardnessOffset = 133;
        private const uint EffortOffset = 134;
        private const uint SubstitutionsOffset = 136;

        /// <summary>The human bitmask inside the match structure.</summary>
        private const uint HumanMaskOffset = 576;

        /// <summary>The greatest match count read from the day's table.</summary>
        private const int MaxMatches = 150;

        /// <summary>The most substitutions the game grants a team per match.</summary>
        internal const byte MaxSubstitutions = 3;

        /// <summary>The substitutes' seats the game keeps per team on the bench.</summary>
        internal const int BenchSize = 7;

        /// <summary>
        /// Flag bits in a player's match flags. Any bit of SentOff blocks a player from coming on.
        /// </summary>
        private const byte WentOff = 4;
        private const byte SentOff = 48;

        // The values of the tactic fields, in the visible order.
        internal static readonly string[] AttitudeNames = { "Abwehrriegel", "Auf Konter", "Vorsichtig", "Normal", "Kontr. offensiv", "Offensiv", "Brechstange" };
        internal static readonly string[] HardnessNames = { "Gewalttätig", "Rauh", "Normal", "Rücksichtsvoll", "Nonnenhockey" };
        internal static readonly string[] EffortNames = { "110 %", "107 %", "105 %", "102 %", "Normal", "95 %", "90 %" };

        private readonly ProcessMemory memory;
        private readonly FixedAddresses fixedAddresses;
        private readonly uint match;
        private readonly uint clock;

        internal static LiveMatch Find(ProcessMemory memory, FixedAddresses fixedAddresses,
                                       Country country, ushort clubId)
        {
            return fixedAddresses == null ? null : Find(memory, fixedAddresses, country, clubId,
                fixedAddresses.Runtime(memory, Settings.MatchTableOffset), fixedAddresses.Runtime(memory, Settings.MatchClockOffset));
        }

        internal static LiveMatch Find(ProcessMemory memory, FixedAddresses fixedAddresses,
                                       Country country, ushort clubId, uint table, uint clockAddress)
        {
            byte[] clock = memory.ReadBytesAtAddress(clockAddress, 10);
            if (clock == null) return null;
            // Byte 2 of the clock holds the day's match count. It is capped at MaxMatches, and a
            // negative value means no match is searched.
            int count = System.Math.Min((int)BitConverter.ToInt16(clock, 2), MaxMatches);
            for (int i = 0; i < count; i++)
            {
                uint entry = table + (uint)i * Settings.MatchStride;
                byte[] teams = memory.ReadBytesAtAddress(entry, 8);
                byte[] humans = memory.ReadBytesAtAddress(entry + HumanMaskOffset, 2);
                // Only matches with a human side count.
                if (teams == null || humans == null || BitConverter.ToInt16(humans, 0) == 0) continue;
                // Team bytes: 0 is the home country, 2-3 the home club, 4 the away country and 6-7
                // the away club. The first matching match wins.
                if (teams[0] == (byte)country && BitConverter.ToUInt16(teams, 2) == clubId)
                    return new LiveMatch(memory, fixedAddresses, entry, clockAddress, true, country, clubId);
                if (teams[4] == (byte)country && BitConverter.ToUInt16(teams, 6) == clubId)
                    return new LiveMatch(memory, fixedAddresses, entry, clockAddress, false, country, clubId);
            }
            return null;
        }

        private LiveMatch(ProcessMemory memory, FixedAddresses fixedAddresses, uint match, uint clock,
                          bool isHome, Country country, ushort clubId)
        {
            this.memory = memory; this.fixedAddresses = fixedAddresses; this.match = match; this.clock = clock;
            IsHome = isHome; Country = country; ClubId = clubId;
        }

        public bool IsHome { get; }
        public Country Country { get; }
        public ushort ClubId { get; }

        /// <summary>
        /// The managed team side's address inside the match structure: the home side on
        /// home matches, the away side on away matches.
        /// </summary>
        private uint Team
        {
            get { return match + (IsHome ? 0 : AwayShift); }
        }

        /// <summary>
        /// The minute sits at clock + 8, inside the 10 bytes Find reads from the clock.
        /// </summary>
        public short Minute { get { return ReadInt16(memory.ReadBytesAtAddress(clock + 8, 2)); } }
        public short HomeGoals { get { return ReadInt16(memory.ReadBytesAtAddress(match + 14, 2)); } }
        public short AwayGoals { get { return ReadInt16(memory.ReadBytesAtAddress(match + 16, 2)); } }
        /// <summary>The opponent's country and club - the team that is not the managed side.</summary>
        public KeyValuePair<Country, ushort> Opponent
        {
            get
            {
                // An unreadable team block gives country 0 and club 0.
                byte[] teams = memory.ReadBytesAtAddress(match, 8) ?? new byte[8];
                int offset = IsHome ? 4 : 0;
                return new KeyValuePair<Country, ushort>((Country)teams[offset], BitConverter.ToUInt16(teams, offset + 2));
            }
        }

        public byte Substitutions
        {
            get { return ReadByte(SubstitutionsOffset); }
            // Values above MaxSubstitutions are stored as MaxSubstitutions.
            set { memory.WriteBytesAtAddress(Team + SubstitutionsOffset, new byte[] { System.Math.Min(value, MaxSubstitutions) }); }
        }
        public byte Attitude
        {
            get { return ReadByte(AttitudeOffset); }
            set { WriteTactic(AttitudeOffset, value, AttitudeNames.Length); }
        }
        public byte Hardness
        {
            get { return ReadByte(HardnessOffset); }
            set { WriteTactic(HardnessOffset, value, HardnessNames.Length); }
        }
        public byte Effort
        {
            get { return ReadByte(EffortOffset); }
            set { WriteTactic(EffortOffset, value, EffortNames.Length); }
        }

        /// <summary>The managed team side's strength factor.</summary>
        public short Factor
        {
            get { return ReadInt16(memory.ReadBytesAtAddress(Team + 112, 2)); }
            set { memory.WriteBytesAtAddress(Team + 112, BitConverter.GetBytes(value)); }
        }

        /// <summary>The other team side's strength factor - the managed team's opponent.</summary>
        public short OpponentFactor
        {
            get { return ReadInt16(memory.ReadBytesAtAddress(OpponentTeam + 112, 2)); }
            set { memory.WriteBytesAtAddress(OpponentTeam + 112, BitConverter.GetBytes(value)); }
        }

        private uint OpponentTeam
        {
            get { return match + (IsHome ? AwayShift : 0); }
        }

        private byte ReadByte(uint offset)
        {
            byte[] buffer = memory.ReadBytesAtAddress(Team + offset, 1);
            return buffer == null ? (byte)0 : buffer[0];
        }

        private void WriteTactic(uint offset, byte value, int count)
        {
            // Values outside the name list are ignored. The index is the position in the matching
            // names array.
            if (value >= count) return;
            memory.WriteBytesAtAddress(Team + offset, new byte[] { value });
            byte[] mask = memory.ReadBytesAtAddress(match + HumanMaskOffset, 2);
            // After each tactic write, the side's bit is ORed into the human mask: 4 for home, 8
            // for away. All other bits are kept.
            if (mask != null) memory.WriteBytesAtAddress(match + HumanMaskOffset, BitConverter.GetBytes((ushort)(BitConverter.ToUInt16(mask, 0) | (IsHome ? 4 : 8))));
        }

        /// <summary>
        /// Player record ids from the club's data block, 0 on an empty place. The block is
        /// read from the club's first working copy when one exists, else from its record.
        /// </summary>
        private ushort[] ReadIds(uint offset, int count)
        {
            var copies = ClubCopies();
            // Only the first working copy is used. Without one, the offset goes through the
            // segments into the record, and a field outside them reads as nothing.
            uint? fields = copies.FirstOrDefault() != 0 ? copies.FirstOrDefault() + offset
                : ClubRecords.RecordAddress(memory, fixedAddresses, Country, ClubId) is uint record ? ClubRecords.RecordField(record, offset, count * 2) : null;
            byte[] ids = fields.HasValue ? memory.ReadBytesAtAddress(fields.Value, count * 2) : null;
            // An unreadable block gives all zeros, the same as open places.
            return Enumerable.Range(0, count).Select(i => ids == null ? (ushort)0 : BitConverter.ToUInt16(ids, i * 2)).ToArray();
        }

        /// <summary>The club's line-up record (eleven ids, 0 = an open place).</summary>
        public ushort[] LineUp { get { return ReadIds(Settings.ClubLineUpOffset, 11); } }

        /// <summary>The bench record (seven ids, 0 = an open seat).</summary>
        public ushort[] Bench { get { return ReadIds(Settings.ClubBenchOffset, BenchSize); } }

        /// <summary>
        /// The squad's players that may take a seat on the bench: not in the line-up and
        /// allowed by their match flags.
        /// </summary>
        public List<ushort> BenchCandidates(IEnumerable<ushort> squad)
        {
            HashSet<ushort> lineUp = new HashSet<ushort>(LineUp);
            Dictionary<ushort, uint> copies = ClubSquads.PlayerWorkingCopies(memory, fixedAddresses);
            // Id 0 stands for an empty place and is never a candidate.
            return squad.Where(id => id != 0 && !lineUp.Contains(id) && MayComeOn(copies, id)).ToList();
        }

        /// <summary>A player without match flags, or one who went off without being sent off.</summary>
        private bool MayComeOn(Dictionary<ushort, uint> copies, ushort id)
        {
            uint copy;
            byte flag = copies.TryGetValue(id, out copy) ? (memory.ReadBytesAtAddress(copy + Settings.PlayerMatchFlagsOffset, 1) ?? new byte[] { 0 })[0] : (byte)0;
            // Flag 4 may come on. Flag 52 (4 with SentOff bits) may not, and neither may flag 16.
            return flag == 0 || ((flag & WentOff) != 0 && (flag & SentOff) == 0);
        }
        /// <summary>Sets the managed team's bench record (up to seven player record ids, 0 = an open seat).</summary>
        public void WriteBench(ushort[] bench)
        {
            byte[] bytes = new byte[BenchSize * 2];
            // Ids past seven are dropped, and a shorter array leaves the remaining seats at 0.
            for (int i = 0; i < BenchSize && i < bench.Length; i++) Array.Copy(BitConverter.GetBytes(bench[i]), 0, bytes, i * 2, 2);
            // The bench is written to every working copy and to the record, so each place the
            // block is read from shows the same seats.
            foreach (uint copy in ClubCopies()) memory.WriteBytesAtAddress(copy + Settings.ClubBenchOffset, bytes);
            if (ClubRecords.RecordAddress(memory, fixedAddresses, Country, ClubId) is uint record && ClubRecords.RecordField(record, Settings.ClubBenchOffset, bytes.Length) is uint recordBench)
                memory.WriteBytesAtAddress(recordBench, bytes);
            Logger.Debug($"LiveMatch: bench of {Country}/{ClubId} set to {string.Join(", ", bench.Select(n => n.ToString()).ToArray())}.");
        }

        /// <summary>The managed club's working copies, as the game's cache lists them.</summary>
        private List<uint> ClubCopies()
        {
            return ClubRecords.WorkingCopies(memory, fixedAddresses, Country, ClubId);
        }

        private static short ReadInt16(byte[] bytes)
        {
            // An unreadable value reads as 0.
            return bytes == null ? (short)0 : BitConverter.ToInt16(bytes, 0);
        }
    }
}
