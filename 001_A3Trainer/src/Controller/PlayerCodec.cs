/*
 * Converts players between the game's byte layouts and the Player model, and turns edits back into
 * memory writes. FromRecord decodes one player record, unpacking the packed foot, appearance and
 * hair bytes and the status bits. ApplyCompact then lets the working copy overwrite the fields it
 * also holds. Changes compares an original Player with an edited one and emits a MemoryWrite for
 * each changed field: to the record and, where the player has a cache entry and the field exists
 * there, also to the working copy, with injury days going only to the working copy. Packed bytes
 * are rebuilt from their current value, so bits outside the known fields survive.
 */
using System;
using System.Collections.Generic;
using A3_Trainer.Model;

namespace A3_Trainer.Controller {
    /// <summary>
    /// Liest Spieler aus dem vollen Satz (852 Bytes ab 0xC02550) und der Arbeitskopie (208 Bytes
    /// hinter dem Cacheeintrag) und bildet die Schreibvorgänge für geänderte Werte.
    /// </summary>
    internal static class PlayerCodec {
        /// <summary>
        /// Record i starts at Table + i × RecordSize; for slot 3 that is 0xC02550 + 2556 =
        /// 0xC02F4C.
        /// </summary>
        const uint Table = 0xC02550;
        const int RecordSize = 852;
        /// <summary>The compact record starts 8 bytes into the cache entry (A3Game.ReadPlayers).</summary>
        const int CompactStart = 8;
        /// <summary>
        /// Not known from the code: the bit layout of the packed bytes must match the game's
        /// player record. FootAndReputation: foot in bits 0–1, reputation in bits 2–3.
        /// Appearance: skin colour in bits 0–1, beard bits 2–5. Hair: colour in the low, type in
        /// the high nibble. Bits outside these fields are kept on writing.
        /// </summary>
        const int FootMask = 0x03, ReputationShift = 2, ReputationMask = 0x0C;
        /// <summary>
        /// For an appearance byte 0xC5, skin colour is 0xC5 &amp; 0x03 = 1 and beard is (0xC5 &amp;
        /// 0x3C) &gt;&gt; 2 = 1; the top two bits 0xC0 belong to neither field.
        /// </summary>
        const int SkinMask = 0x03, BeardShift = 2, BeardMask = 0x3C;
        /// <summary>
        /// Not known from the code: the compact birth date must match the game's working copy. It
        /// is day, month and a signed word of years relative to the game's base year.
        /// </summary>
        const int CompactYear = CompactOffset.BirthDate + 2;

        /// <summary>Ein Satz ist belegt, wenn sein Belegt-Byte nicht 0 ist.</summary>
        internal static bool IsUsed(byte[] table, int record) {
            // record is a byte offset into table, not a slot number.
            return table[record + RecordOffset.Used] != 0;
        }

        /// <summary>
        /// Changes later finds the record's address from Index alone, so slot must be the record's
        /// position in the game's table.
        /// </summary>
        internal static Player FromRecord(byte[] table, int record, int slot) {
            int Byte(int offset) { return table[record + offset]; }
            // Word reads unsigned 16-bit values, so 0xFFFF comes back as 65535; here only the
            // birth year and the child years are read as signed.
            int Word(int offset) { return BitConverter.ToUInt16(table, record + offset); }
            Player player = new Player {
                Index = slot,
                ClubCountry = Byte(RecordOffset.ClubCountry), ClubNumber = Byte(RecordOffset.ClubNumber),
                BirthDate = new GameDate(BitConverter.ToInt16(table, record + RecordOffset.BirthYear),
                    Byte(RecordOffset.BirthMonth), Byte(RecordOffset.BirthDay)),
                Nationality = Byte(RecordOffset.Nationality), SecondNationality = Byte(RecordOffset.SecondNationality),
                SkinColor = Byte(RecordOffset.Appearance) & SkinMask,
                Beard = (Byte(RecordOffset.Appearance) & BeardMask) >> BeardShift,
                HairColor = Byte(RecordOffset.Hair) & 0x0F, HairType = Byte(RecordOffset.Hair) >> 4,
                NationalTeam = Byte(RecordOffset.NationalTeam),
                Relationship = Byte(RecordOffset.Relationship), NameCountry = Byte(RecordOffset.NameCountry),
                Partner = Byte(RecordOffset.PartnerName), ChildCount = Byte(RecordOffset.ChildCount),
                Hobby = Byte(RecordOffset.Hobby),
                Strength = Byte(RecordOffset.Strength), Position = Byte(RecordOffset.Position),
                YouthTeam = Byte(RecordOffset.YouthTeam),
                SidePosition1 = Byte(RecordOffset.SidePosition1), SidePosition2 = Byte(RecordOffset.SidePosition2),
                Talent = Byte(RecordOffset.Talent), ShirtNumber = Byte(RecordOffset.ShirtNumber),
                Foot = Byte(RecordOffset.FootAndReputation) & FootMask,
                Reputation = (Byte(RecordOffset.FootAndReputation) & ReputationMask) >> ReputationShift,
                Skills = Word(RecordOffset.Skills), MinusSkills = Word(RecordOffset.MinusSkills),
                Traits = Word(RecordOffset.Traits), Character = Word(RecordOffset.Character),
                Condition = Word(RecordOffset.Condition), Freshness = Word(RecordOffset.Freshness),
                Morale = Word(RecordOffset.Morale), FormBase = Byte(RecordOffset.FormBase),
                Health = Byte(RecordOffset.Health), InjuryType = Byte(RecordOffset.InjuryType),
                Groggy = Byte(RecordOffset.Groggy) != 0, RecordInjured = Byte(RecordOffset.InjuryFlag) != 0,
                Salary = Word(RecordOffset.Salary), MatchBonus = Word(RecordOffset.MatchBonus),
                GoalBonus = Word(RecordOffset.GoalBonus), ReleaseClause = Word(RecordOffset.ReleaseClause),
                ContractEndYear = Word(RecordOffset.ContractEnd), ContractFlags = Word(RecordOffset.ContractFlags)
            };
            // Keeps the raw flag dword and splits out the three status switches; ApplyCompact
            // repeats this with the working copy's flags, which then win.
            SetFlags(player, BitConverter.ToUInt32(table, record + RecordOffset.Flags));
            // Five children, each with a name byte and a four-byte date that Date reads.
            for (int i = 0; i < 5; i++) {
                player.ChildNames[i] = Byte(RecordOffset.ChildNames + i);
                player.ChildBirthDates[i] = Date(table, record + RecordOffset.ChildBirthDates + i * 4);
            }
            // SeasonStat.All fixes both the order of player.SeasonStats and each value's record
            // offset; Changes walks the same list to write them back.
            for (int i = 0; i < SeasonStat.All.Length; i++) player.SeasonStats[i] = Word(SeasonStat.All[i].Offset);
            return player;
        }

        /// <summary>Die Werte der Arbeitskopie gehen denen des Satzes vor.</summary>
        internal static void ApplyCompact(Player player, byte[] compact, int baseYear) {
            // Only fields the working copy holds are replaced; second nationality, appearance,
            // hair, family, hobby, youth team, foot, reputation, form base, injury flag and season
            // stats keep the record's values, and InjuryDays is set only here.
            int Word(int offset) { return BitConverter.ToUInt16(compact, offset); }
            player.Strength = compact[CompactOffset.Strength];
            player.Position = compact[CompactOffset.Position];
            player.SidePosition1 = compact[CompactOffset.SidePosition1];
            player.SidePosition2 = compact[CompactOffset.SidePosition2];
            player.ClubCountry = compact[CompactOffset.ClubCountry];
            player.ClubNumber = compact[CompactOffset.ClubNumber];
            player.Talent = compact[CompactOffset.Talent];
            player.Skills = Word(CompactOffset.Skills);
            player.MinusSkills = Word(CompactOffset.MinusSkills);
            player.Traits = Word(CompactOffset.Traits);
            player.Character = Word(CompactOffset.Character);
            player.Health = compact[CompactOffset.Health];
            player.Condition = Word(CompactOffset.Condition);
            player.Freshness = Word(CompactOffset.Freshness);
            // The working copy's flag dword replaces the record's, including the three status
            // switches.
            SetFlags(player, BitConverter.ToUInt32(compact, CompactOffset.Flags));
            player.Nationality = compact[CompactOffset.Nationality];
            player.ShirtNumber = compact[CompactOffset.ShirtNumber];
            player.InjuryDays = Word(CompactOffset.InjuryDays);
            player.InjuryType = compact[CompactOffset.InjuryType];
            player.Groggy = compact[CompactOffset.Groggy] != 0;
            player.Salary = Word(CompactOffset.Salary);
            player.MatchBonus = Word(CompactOffset.MatchBonus);
            player.GoalBonus = Word(CompactOffset.GoalBonus);
            player.ReleaseClause = Word(CompactOffset.ReleaseClause);
            player.ContractEndYear = Word(CompactOffset.ContractEnd);
            player.ContractFlags = Word(CompactOffset.ContractFlags);
            player.NationalTeam = compact[CompactOffset.NationalTeam];
            player.Morale = Word(CompactOffset.Morale);
            // The year is a signed offset from baseYear: with baseYear 1990 and the word 0xFFEC
            // (−20) the birth year is 1970. The month sits one byte after the day.
            player.BirthDate = new GameDate(baseYear + BitConverter.ToInt16(compact, CompactYear),
                compact[CompactOffset.BirthDate + 1], compact[CompactOffset.BirthDate]);
        }

        /// <summary>
        /// Schreibvorgänge für alles, was sich geändert hat: in den Satz und, bei einer
        /// Arbeitskopie, auch dorthin. footAndReputation und appearance sind die aktuellen Bytes
        /// des Satzes, deren übrige Bits erhalten bleiben. Namen schreibt A3Game selbst.
        /// </summary>
        internal static IEnumerable<MemoryWrite> Changes(Player original, Player edited, int baseYear, int footAndReputation, int appearance) {
            // Writes are only collected here, in the order below; nothing reaches the game until
            // the caller applies the list.
            List<MemoryWrite> writes = new List<MemoryWrite>();
            // The record address comes from edited.Index, so original and edited must describe the
            // same slot.
            uint record = Table + (uint)(edited.Index * RecordSize);
            // A CacheEntry of 0 means the player has no working copy, and then only record writes
            // are made.
            uint compact = edited.CacheEntry != 0 ? edited.CacheEntry + CompactStart : 0;
            // A compact offset below 0 means the field exists only in the record.
            void Put(bool changed, int recordOffset, int compactOffset, byte[] data) {
                if (!changed) return;
                writes.Add(new MemoryWrite(record + (uint)recordOffset, data));
                // The working copy gets its own clone of the bytes, so the two MemoryWrites never
                // share one array.
                if (compact != 0 && compactOffset >= 0) writes.Add(new MemoryWrite(compact + (uint)compactOffset, (byte[])data.Clone()));
            }
            // Byte keeps only the low 8 bits of now and Word the low 16, so out-of-range values
            // wrap instead of failing: 300 becomes 44 and 70000 becomes 4464.
            void Byte(int was, int now, int recordOffset, int compactOffset) { Put(was != now, recordOffset, compactOffset, new[] { (byte)now }); }
            void Word(int was, int now, int recordOffset, int compactOffset) { Put(was != now, recordOffset, compactOffset, BitConverter.GetBytes((ushort)now)); }

            // Any change to the date rewrites all its parts: day and month as two adjacent record
            // bytes from BirthDay, the year as a signed word, and the four compact bytes together.
            if (!edited.BirthDate.Equals(original.BirthDate)) {
                GameDate date = edited.BirthDate;
                Put(true, RecordOffset.BirthDay, -1, new[] { (byte)date.Day, (byte)date.Month });
                Put(true, RecordOffset.BirthYear, -1, BitConverter.GetBytes((short)date.Year));
                // The compact year is stored relative to baseYear, low byte first: 1975 with
                // baseYear 1990 gives −15, written as 0xF1, 0xFF.
                if (compact != 0) writes.Add(new MemoryWrite(compact + CompactOffset.BirthDate, new[] {
                    (byte)date.Day, (byte)date.Month, (byte)(date.Year - baseYear), (byte)((date.Year - baseYear) >> 8) }));
            }
            Byte(original.Nationality, edited.Nationality, RecordOffset.Nationality, CompactOffset.Nationality);
            Byte(original.SecondNationality, edited.SecondNationality, RecordOffset.SecondNationality, -1);
            // Clears the skin and beard bits of the current byte and puts in the edited ones, so
            // the top two bits survive: 0xC5 with skin 2 and beard 3 becomes 0xC0 | 0x02 | 0x0C =
            // 0xCE. It is written only when it differs from the current byte.
            int look = appearance & ~(SkinMask | BeardMask) | edited.SkinColor & SkinMask | edited.Beard << BeardShift & BeardMask;
            Byte(appearance, look, RecordOffset.Appearance, -1);
            // Hair fills the whole byte; a type above 15 is cut to its low four bits by the byte
            // cast.
            Byte(original.HairColor | original.HairType << 4, edited.HairColor & 0x0F | edited.HairType << 4, RecordOffset.Hair, -1);
            Byte(original.NationalTeam, edited.NationalTeam, RecordOffset.NationalTeam, CompactOffset.NationalTeam);
            // Both dwords are rebuilt from the switches, so a changed switch alone is enough to
            // write the whole dword to record and working copy.
            uint flags = Flags(edited);
            Put(flags != Flags(original), RecordOffset.Flags, CompactOffset.Flags, BitConverter.GetBytes(flags));
            Byte(original.Relationship, edited.Relationship, RecordOffset.Relationship, -1);
            Byte(original.Partner, edited.Partner, RecordOffset.PartnerName, -1);
            Byte(original.ChildCount, edited.ChildCount, RecordOffset.ChildCount, -1);
            // Child data lives only in the record; each date is written as day, month and the
            // year's low and high byte.
            for (int i = 0; i < 5; i++) {
                Byte(original.ChildNames[i], edited.ChildNames[i], RecordOffset.ChildNames + i, -1);
                GameDate child = edited.ChildBirthDates[i];
                Put(!child.Equals(original.ChildBirthDates[i]), RecordOffset.ChildBirthDates + i * 4, -1,
                    new[] { (byte)child.Day, (byte)child.Month, (byte)child.Year, (byte)(child.Year >> 8) });
            }
            Byte(original.Hobby, edited.Hobby, RecordOffset.Hobby, -1);
            Byte(original.Strength, edited.Strength, RecordOffset.Strength, CompactOffset.Strength);
            Byte(original.Position, edited.Position, RecordOffset.Position, CompactOffset.Position);
            Byte(original.SidePosition1, edited.SidePosition1, RecordOffset.SidePosition1, CompactOffset.SidePosition1);
            Byte(original.SidePosition2, edited.SidePosition2, RecordOffset.SidePosition2, CompactOffset.SidePosition2);
            Byte(original.Talent, edited.Talent, RecordOffset.Talent, CompactOffset.Talent);
            Byte(original.ShirtNumber, edited.ShirtNumber, RecordOffset.ShirtNumber, CompactOffset.ShirtNumber);
            // Same rebuild as for appearance: 0x81 with foot 2 and reputation 3 becomes 0x80 |
            // 0x02 | 0x0C = 0x8E.
            int foot = footAndReputation & ~(FootMask | ReputationMask) | edited.Foot & FootMask
                | edited.Reputation << ReputationShift & ReputationMask;
            Byte(footAndReputation, foot, RecordOffset.FootAndReputation, -1);
            Word(original.Skills, edited.Skills, RecordOffset.Skills, CompactOffset.Skills);
            Word(original.MinusSkills, edited.MinusSkills, RecordOffset.MinusSkills, CompactOffset.MinusSkills);
            Word(original.Traits, edited.Traits, RecordOffset.Traits, CompactOffset.Traits);
            Word(original.Character, edited.Character, RecordOffset.Character, CompactOffset.Character);
            Word(original.Condition, edited.Condition, RecordOffset.Condition, CompactOffset.Condition);
            Word(original.Freshness, edited.Freshness, RecordOffset.Freshness, CompactOffset.Freshness);
            Byte(original.FormBase, edited.FormBase, RecordOffset.FormBase, -1);
            Byte(original.Health, edited.Health, RecordOffset.Health, CompactOffset.Health);
            // Booleans are written as 1 or 0; reading treats any non-zero byte as true, so a
            // stored 2 reads as true and is rewritten only if the switch changes.
            Byte(original.Groggy ? 1 : 0, edited.Groggy ? 1 : 0, RecordOffset.Groggy, CompactOffset.Groggy);
            Byte(original.RecordInjured ? 1 : 0, edited.RecordInjured ? 1 : 0, RecordOffset.InjuryFlag, -1);
            // Injury days exist only in the working copy.
            if (compact != 0 && edited.InjuryDays != original.InjuryDays)
                writes.Add(new MemoryWrite(compact + CompactOffset.InjuryDays, BitConverter.GetBytes((ushort)edited.InjuryDays)));
            Word(original.Salary, edited.Salary, RecordOffset.Salary, CompactOffset.Salary);
            Word(original.MatchBonus, edited.MatchBonus, RecordOffset.MatchBonus, CompactOffset.MatchBonus);
            Word(original.GoalBonus, edited.GoalBonus, RecordOffset.GoalBonus, CompactOffset.GoalBonus);
            Word(original.ReleaseClause, edited.ReleaseClause, RecordOffset.ReleaseClause, CompactOffset.ReleaseClause);
            Word(original.ContractEndYear, edited.ContractEndYear, RecordOffset.ContractEnd, CompactOffset.ContractEnd);
            Word(original.ContractFlags, edited.ContractFlags, RecordOffset.ContractFlags, CompactOffset.ContractFlags);
            // Season statistics exist only in the record.
            for (int i = 0; i < SeasonStat.All.Length; i++)
                Word(original.SeasonStats[i], edited.SeasonStats[i], SeasonStat.All[i].Offset, -1);
            return writes;
        }

        static void SetFlags(Player player, uint flags) {
            // The raw dword is kept so Flags can later restore every bit outside the three
            // switches.
            player.Flags = flags;
            player.HomegrownForeigner = (flags & StatusFlag.HomegrownForeigner) != 0;
            player.CaptainRetired = (flags & StatusFlag.CaptainRetired) != 0;
            player.NationalPlayer = (flags & StatusFlag.NationalPlayer) != 0;
        }

        /// <summary>Flags with the three status bits taken from the player's switches.</summary>
        static uint Flags(Player player) {
            // Clears the three status bits and sets each one its switch asks for; all other bits
            // come from the flags last read.
            uint flags = player.Flags & ~(uint)(StatusFlag.HomegrownForeigner | StatusFlag.CaptainRetired | StatusFlag.NationalPlayer);
            if (player.HomegrownForeigner) flags |= StatusFlag.HomegrownForeigner;
            if (player.CaptainRetired) flags |= StatusFlag.CaptainRetired;
            if (player.NationalPlayer) flags |= StatusFlag.NationalPlayer;
            return flags;
        }

        static GameDate Date(byte[] data, int offset) {
            // Four bytes, little-endian: day at offset, month at offset + 1, signed year word at
            // offset + 2.
            return new GameDate(BitConverter.ToInt16(data, offset + 2), data[offset + 1], data[offset]);
        }
    }
}
