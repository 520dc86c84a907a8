/*
 * Reads and writes fields in a running game's memory through IGameMemory, turning fixed-address
 * tables into model objects (players, clubs, managers, stadiums, finances, stocks, depots,
 * careers) and writing back only the fields that differ between an original and an edited copy.
 * Most club work starts from a ClubKey that ClubAddress resolves to a club record, while ClubCopy
 * may find a second in-match copy that writes must mirror. Manager fields go through ManagerField,
 * which picks a live block or a mapped data-pool address, and WriteManagerField writes to both.
 * The read helpers return 0 or an empty string when a read yields null, but NameIndex throws
 * instead. Save methods compare the edited object against the original that was read earlier, so
 * they expect that original to be passed back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using A3_Trainer.Model;

namespace A3_Trainer.Controller {
    /// <summary>
    /// Lese- und Schreibzugriff auf den Speicher des laufenden Spiels. Klubsätze liegen
    /// ab 0x1A72FF8 als 2.448-Byte-Structs.
    /// </summary>
    sealed class A3Game {
        /// <summary>
        /// Caps how many distinct nodes ReadPlayerCache visits, so a cyclic or very large tree in
        /// foreign memory cannot keep the walk running without end.
        /// </summary>
        const int MaxCacheNodes = 5000;
        /// <summary>
        /// Every read and write goes through this object; a read that returns null is treated as
        /// "not available" throughout.
        /// </summary>
        readonly IGameMemory memory;
        internal A3Game(IGameMemory memory) { this.memory = memory; }

        /// <summary>
        /// Returns true only when both the first dword of the player table and the first club
        /// record hold the expected fixed values. The second value is the same marker that
        /// ClubAddress checks at the start of each club record.
        /// </summary>
        internal bool IsSupportedBuild() {
            return ReadUInt32(0xC02550) == 0x83271C && ReadUInt32(0x1A72FF8) == 0x8317AC;
        }
        /// <summary>
        /// Unsigned word, 0 when unreadable; PlayerCodec uses it to convert between compact data
        /// and records.
        /// </summary>
        internal int BaseYear() { return ReadUInt16(0xB5CBCA); }
        internal GameDate? Today() {
            // The day index is an unsigned word plus a signed word; the cast to short turns values
            // above 32767 into negative offsets. Each calendar entry takes 4 bytes, so day 10
            // reads from 0xB1F874 + 40.
            int day = ReadUInt16(0xB5CBE0) + (short)ReadUInt16(0xB5CBD4);
            byte[] calendar = memory.Read((uint)(0xB1F874 + day * 4), 4);
            if (calendar == null) return null;
            int year = BitConverter.ToInt16(calendar, 0), dayOfYear = BitConverter.ToInt16(calendar, 2);
            // The entry holds the year as a word, then the day of year as a word. Years below 1900
            // and days outside 0..365 give null, so unreadable or stray entries never become a
            // date.
            return year >= 1900 && dayOfYear >= 0 && dayOfYear <= 365 ? GameDate.FromDayOfYear(year, dayOfYear) : null;
        }

        /// <summary>Der Klub des aktiven Managers.</summary>
        internal ClubKey? OwnClub() { return OwnClub(ActiveManager()); }
        /// <summary>
        /// Country 0 counts as no club. The key is also rejected when its record is not active.
        /// </summary>
        internal ClubKey? OwnClub(int manager) {
            ClubKey key = ManagerClub(manager);
            return key.Country > 0 && ClubAddress(key).HasValue ? key : null;
        }

        /// <summary>Der Länderbeginn ab 0xAE5EF0 plus Nummer ergibt die laufende Satznummer. Null, wenn der Satz nicht aktiv ist.</summary>
        internal uint? ClubAddress(ClubKey key) {
            // Country and number must both fit in a byte; keys outside 0..255 give null before any
            // memory is read.
            if (key.Country < 0 || key.Country > 0xFF || key.Number < 0 || key.Number > 0xFF) return null;
            // Each country has a 2-byte start serial at 0xAE5EF0 + country*2, and the club number
            // is added to it. If country 3 starts at 40 and the number is 5, the serial is 45 and
            // the record is at 0x1A72FF8 + 45*2448.
            int serial = ReadUInt16((uint)(0xAE5EF0 + key.Country * 2)) + key.Number;
            // Only 492 club records exist; any serial outside 0..491 gives null.
            if (serial < 0 || serial >= 492) return null;
            uint address = (uint)(0x1A72FF8 + serial * 2448);
            // A record counts as active only when it begins with the marker value and has a
            // non-empty trimmed name at +0x20.
            return ReadUInt32(address) == 0x8317AC && ReadString(address + 0x20, 20).Length > 0 ? address : null;
        }
        /// <summary>
        /// Returns an empty string for an inactive club instead of null.
        /// </summary>
        internal string ClubName(ClubKey key) { uint? address = ClubAddress(key); return address == null ? "" : ReadString(address.Value + 0x20, 20); }

        /// <summary>Alle Vereine, die Spieler haben, nach der Lage ihres Satzes im Speicher.</summary>
        internal List<ClubKey> ReadClubs() {
            // Maps each club to its record address, so the result can be ordered by memory layout;
            // the dictionary also removes duplicates.
            Dictionary<ClubKey, int> position = new Dictionary<ClubKey, int>();
            // The whole player table is read in one call: 17006 slots of 852 bytes each.
            byte[] table = memory.Read(0xC02550, 17006 * 852);
            if (table == null) return new List<ClubKey>();
            for (int slot = 0; slot < 17006; slot++) {
                int record = slot * 852;
                // Slots that PlayerCodec does not report as used are skipped.
                if (!PlayerCodec.IsUsed(table, record)) continue;
                // A player's club key comes from the two bytes at the RecordOffset club fields of
                // that player's record.
                ClubKey club = new ClubKey(table[record + RecordOffset.ClubCountry], table[record + RecordOffset.ClubNumber]);
                uint? address;
                // The address is looked up only for a club not yet seen. A club whose record is
                // inactive is never added, so it is looked up again for each of its players.
                if (!position.ContainsKey(club) && (address = ClubAddress(club)) != null) position[club] = (int)address.Value;
            }
            // Ascending address order is the same as ascending serial order in the club table.
            return position.OrderBy(c => c.Value).Select(c => c.Key).ToList();
        }

        /// <summary>
        /// Setzt Kondition und Frische aller Spieler eines Klubs. Liefert die Zahl der geänderten Spieler.
        /// </summary>
        internal int SetTeamFitness(ClubKey club, int? condition, int? freshness) {
            // A null condition or freshness leaves that value as it is. A player is saved and
            // counted only when one of the two values actually changes, so a player already at the
            // target value is not counted.
            int changed = 0;
            foreach (Player player in ReadPlayers(club)) {
                // The clone keeps the untouched player as the baseline, because SavePlayer writes
                // only the fields that differ between the two.
                Player edited = player.Clone();
                if (condition != null) edited.Condition = condition.Value;
                if (freshness != null) edited.Freshness = freshness.Value;
                if (edited.Condition != player.Condition || edited.Freshness != player.Freshness) {
                    SavePlayer(player, edited);
                    changed++;
                }
            }
            return changed;
        }

        /// <summary>Index → Cacheeintrag, aus dem Baum ab 0xA3D3C4. Fehler → leere Tabelle.</summary>
        internal Dictionary<int, uint> ReadPlayerCache() {
            // Walks a binary tree with an explicit stack. Each 16-byte node holds the left child
            // at 0, the right child at 4 and, at 12, a pointer to an entry whose first word is a
            // player index. The result maps that index to the entry pointer.
            Dictionary<int, uint> cache = new Dictionary<int, uint>();
            // Guards against cycles and shared nodes; a node that was already visited is popped
            // and skipped.
            HashSet<uint> visited = new HashSet<uint>();
            Stack<uint> nodes = new Stack<uint>();
            uint root = ReadUInt32(0xA3D3C4);
            if (root != 0) nodes.Push(root);
            // The walk stops after MaxCacheNodes distinct nodes, so the cache may then be
            // incomplete.
            while (nodes.Count > 0 && visited.Count < MaxCacheNodes) {
                uint node = nodes.Pop();
                if (!visited.Add(node)) continue;
                byte[] data = memory.Read(node, 16);
                // When a node cannot be read, its children are unknown and that subtree is lost.
                if (data == null) continue;
                uint left = BitConverter.ToUInt32(data, 0), right = BitConverter.ToUInt32(data, 4), copy = BitConverter.ToUInt32(data, 12);
                if (left != 0) nodes.Push(left);
                if (right != 0) nodes.Push(right);
                byte[] key = copy != 0 ? memory.Read(copy, 2) : null;
                if (key != null) {
                    int index = BitConverter.ToInt16(key, 0);
                    // Indices outside the player table are dropped. If two nodes carry the same
                    // index, the one visited later overwrites the earlier one.
                    if (index >= 0 && index < 17006) cache[index] = copy;
                }
            }
            return cache;
        }

        /// <summary>Spieler eines Klubs, nach Position, Stärke und Nachname.</summary>
        internal List<Player> ReadPlayers(ClubKey club) {
            List<Player> players = new List<Player>();
            byte[] table = memory.Read(0xC02550, 17006 * 852);
            if (table == null) return players;
            // The cache is built once per call and then looked up for each slot.
            Dictionary<int, uint> cache = ReadPlayerCache();
            int year = BaseYear();
            for (int slot = 0; slot < 17006; slot++) {
                int record = slot * 852;
                if (!PlayerCodec.IsUsed(table, record)) continue;
                // Every used slot is decoded and given its compact data before the club test, so
                // the test sees the player's values after ApplyCompact has run.
                Player player = PlayerCodec.FromRecord(table, record, slot);
                uint copy;
                if (cache.TryGetValue(slot, out copy)) {
                    // The compact data begins 8 bytes into the cache entry and is 208 bytes long.
                    byte[] compact = memory.Read(copy + 8, 208);
                    if (compact != null) {
                        PlayerCodec.ApplyCompact(player, compact, year);
                        // CacheEntry is set only when the compact data was actually read and
                        // applied.
                        player.CacheEntry = copy;
                    }
                }
                if (player.ClubCountry == club.Country && player.ClubNumber == club.Number) {
                    // Names are resolved only for players who are kept, from the three name-index
                    // words in the record.
                    player.FirstName = ReadName(BitConverter.ToUInt16(table, record + RecordOffset.FirstName));
                    player.LastName = ReadName(BitConverter.ToUInt16(table, record + RecordOffset.LastName));
                    player.ArtistName = ReadName(BitConverter.ToUInt16(table, record + RecordOffset.ArtistName));
                    players.Add(player);
                }
            }
            // Sorted by position ascending, then strength descending, then last name.
            return players
                .OrderBy(p => p.Position)
                .ThenByDescending(p => p.Strength)
                .ThenBy(p => p.LastName)
                .ToList();
        }

        /// <summary>Gegner des Spieltages: der fremde Klub mit den meisten Spielern im Cache.</summary>
        internal ClubKey? NextOpponent(ClubKey own) {
            // Reads the full player table to map each cached slot to its club.
            byte[] table = memory.Read(0xC02550, 17006 * 852);
            if (table == null) return null;
            Dictionary<ClubKey, int> counts = new Dictionary<ClubKey, int>();
            // Only players in the cache count, and their slots are not checked with IsUsed; each
            // of them adds one to its club's tally.
            foreach (int slot in ReadPlayerCache().Keys) {
                int record = slot * 852;
                ClubKey club = new ClubKey(table[record + RecordOffset.ClubCountry], table[record + RecordOffset.ClubNumber]);
                if (club.Equals(own)) continue;
                int count;
                counts[club] = counts.TryGetValue(club, out count) ? count + 1 : 1;
            }
            // Null when no cached player belongs to a club other than own; otherwise returns the
            // club with the highest count.
            return counts.Count == 0 ? null : counts.OrderByDescending(c => c.Value).First().Key;
        }

        internal string ReadName(int nameIndex) {
            // Index 0 and anything from 34000 upward give an empty string; 34000 is also the limit
            // that NameIndex enforces.
            if (nameIndex <= 0 || nameIndex >= 34000) return "";
            // Pointer table of 4 bytes per index; a null pointer gives an empty string, and names
            // are read up to 32 bytes.
            uint address = ReadUInt32((uint)(0x19D3B68 + nameIndex * 4));
            return address == 0 ? "" : ReadString(address, 32);
        }

        /// <summary>Die 100 Vornamen eines Landes.</summary>
        internal string[] ReadFirstNameList(int nameCountry) {
            // Each country has 100 word indices, which is 200 bytes; country 2 starts at 0xB9F048
            // + 400. If the block cannot be read, the array still has 100 entries, all empty.
            byte[] indices = memory.Read((uint)(0xB9F048 + nameCountry * 100 * 2), 100 * 2);
            return Enumerable.Range(0, 100)
                .Select(i => indices == null ? "" : ReadName(BitConverter.ToUInt16(indices, i * 2)))
                .ToArray();
        }

        /// <summary>Ländernamen bis zum ersten leeren Eintrag.</summary>
        internal List<string> ReadCountryNames() {
            // Pointer table of up to 364 entries. Entry 0 is always added even when it is empty,
            // so a list position matches the table index up to the first empty later entry, where
            // the loop stops.
            List<string> names = new List<string>();
            byte[] table = memory.Read(0xAE5940, 364 * 4);
            if (table == null) return names;
            for (int i = 0; i < 364; i++) {
                uint address = BitConverter.ToUInt32(table, i * 4);
                string name = address == 0 ? "" : ReadString(address, 32);
                if (name.Length == 0 && i > 0) break;
                names.Add(name);
            }
            return names;
        }

        /// <summary>
        /// Überträgt, was bearbeitet wurde.
        /// </summary>
        internal void SavePlayer(Player original, Player edited) {
            // The record address comes from edited.Index at 852 bytes per slot, the same layout
            // the read methods use.
            uint record = 0xC02550 + (uint)(edited.Index * 852);
            byte[] footAndReputation = memory.Read(record + RecordOffset.FootAndReputation, 1);
            byte[] appearance = memory.Read(record + RecordOffset.Appearance, 1);
            // PlayerCodec.Changes turns the differences into address/data writes. It also receives
            // the current foot/reputation and appearance bytes, which count as 0 when unreadable.
            foreach (MemoryWrite write in PlayerCodec.Changes(original, edited, BaseYear(), footAndReputation == null ? 0 : footAndReputation[0], appearance == null ? 0 : appearance[0]))
                memory.Write(write.Address, write.Data);
            // The transfer list is touched only when the listed flag changed.
            if (edited.OnTransferList != original.OnTransferList) SetTransferListed(edited, edited.OnTransferList);
            // First and last names are trimmed. An empty first or last name keeps the old index,
            // while an empty artist name clears it, as handled below.
            string first = edited.FirstName.Trim(), last = edited.LastName.Trim(), artist = edited.ArtistName.Trim();
            if (first.Length > 0 && first != original.FirstName) WriteNameIndex(record + RecordOffset.FirstName, NameIndex(first));
            if (last.Length > 0 && last != original.LastName) WriteNameIndex(record + RecordOffset.LastName, NameIndex(last));
            if (artist != original.ArtistName) {
                // An empty artist name writes index 0, which ReadName reads back as empty. Any
                // other name is looked up, and appended to the table when it is missing.
                WriteNameIndex(record + RecordOffset.ArtistName, artist.Length > 0 ? NameIndex(artist) : 0);
                uint flags = ReadUInt32(record + RecordOffset.MoreFlags);
                // The HasArtistName bit is kept in step with whether an artist name is set; the
                // other flag bits are kept.
                flags = artist.Length > 0 ? flags | MoreFlag.HasArtistName : flags & ~MoreFlag.HasArtistName;
                memory.Write(record + RecordOffset.MoreFlags, BitConverter.GetBytes(flags));
            }
        }

        /// <summary>
        /// Name indices are stored as 16-bit words, so the index is truncated to ushort.
        /// </summary>
        void WriteNameIndex(uint address, int index) { memory.Write(address, BitConverter.GetBytes((ushort)index)); }

        /// <summary>
        /// The public form appends a missing name instead of returning -1.
        /// </summary>
        internal int NameIndex(string name) { return NameIndex(name, true); }

        /// <summary>Index eines Namens in der Namenstabelle; fehlt er, wird er angehängt oder -1 geliefert.</summary>
        int NameIndex(string name, bool add) {
            // The pool of NUL-terminated names runs from start up to end. The dword at 0xBA10F0 is
            // the write cursor inside that range, and the word at end holds the name count.
            uint start = 0xBA10F8, end = 0xBDE188;
            uint used = ReadUInt32(0xBA10F0);
            int count = ReadUInt16(0xBDE188);
            // Throws when the cursor lies outside the pool or the count is not in 1..34000.
            if (used < start || used > end || count <= 0 || count > 34000) throw new InvalidOperationException("Namenstabelle nicht lesbar");
            byte[] data = used > start ? memory.Read(start, (int)(used - start)) : new byte[0];
            if (data == null) throw new InvalidOperationException("Namenstabelle nicht lesbar");
            // The pool is split at NUL bytes, and the i-th string is taken as name index i. The
            // search starts at 1 because index 0 means "no name" to ReadName, and matching is
            // exact and case-sensitive.
            string[] names = Text.GetString(data).Split('\0');
            for (int i = 1; i < count && i < names.Length; i++)
                if (names[i] == name) return i;
            if (!add) return -1;
            // Appending writes the string with its terminator at the cursor. It then stores the
            // cursor in pointer slot count, advances the cursor and raises the count in two
            // places. With count 1200 the new name gets index 1200 and the count becomes 1201.
            byte[] bytes = Text.GetBytes(name + "\0");
            // Throws when the string would pass end or the table already holds 34000 names; in
            // that case nothing is written.
            if (used + bytes.Length > end || count >= 34000) throw new InvalidOperationException("Namenstabelle voll");
            memory.Write(used, bytes);
            memory.Write((uint)(0x19D3B68 + count * 4), BitConverter.GetBytes(used));
            memory.Write(0xBA10F0, BitConverter.GetBytes(used + (uint)bytes.Length));
            byte[] newCount = BitConverter.GetBytes((ushort)(count + 1));
            memory.Write(0xBDE188, newCount);
            memory.Write(0xBDE190, newCount);
            return count;
        }

        /// <summary>
        /// Uses whichever manager ActiveManager picks.
        /// </summary>
        internal ClubInfo ReadClubInfo() { return ReadClubInfo(ActiveManager()); }

        /// <summary>Klub und Vertrag des Managers.</summary>
        internal ClubInfo ReadClubInfo(int manager) {
            // Null when the manager has no active club; otherwise the club fields come from
            // ReadClub and the manager fields are added to them.
            ClubKey? own = OwnClub(manager);
            if (own == null) return null;
            ClubInfo info = ReadClub(own.Value);
            // Six bytes: a signed base word, two unsigned bytes and two signed bytes. With bytes
            // 2..5 equal to 5, 0, 0xFE and 3, the bonus is 5 + 0 - 2 + 3 = 6, and unreadable trust
            // counts as all zeros.
            byte[] trust = memory.Read(ManagerField(manager, 0x1B99684), 6) ?? new byte[6];
            // The contract block starts at the salary field; the bonus, option, year and exit
            // fields are read at ContractOffset distances from it, so all of them follow the same
            // live or pool choice.
            uint contract = ManagerField(manager, 0x1B99638);
            info.Manager = manager;
            info.ManagerFirstName = ReadString(ManagerField(manager, 0x1B995E8), 10);
            info.ManagerLastName = ReadString(ManagerField(manager, 0x1B995F2), 16);
            info.ManagerSalary = (int)ReadUInt32(contract);
            info.PointBonus = (int)ReadUInt32(contract + ContractOffset.PointBonus);
            info.CupBonus = (int)ReadUInt32(contract + ContractOffset.CupBonus);
            info.TitleBonus = (int)ReadUInt32(contract + ContractOffset.TitleBonus);
            info.GoalBonus = (int)ReadUInt32(contract + ContractOffset.GoalBonus);
            info.ClubOption = ReadByte(contract + ContractOffset.ClubOption) != 0;
            info.ContractYears = ReadUInt16(contract + ContractOffset.Years);
            info.ExitClause = ReadByte(contract + ContractOffset.ExitClause) != 0;
            info.ManagerPrivateMoney = (int)ReadUInt32(ManagerField(manager, 0x1B99680));
            info.MediaPopularity = ReadByte(ManagerField(manager, 0x1B99622));
            info.PublicPopularity = ReadByte(ManagerField(manager, 0x1B99623));
            info.FanPopularity = ReadByte(ManagerField(manager, 0x1B99624));
            // Derived from the manager's level and competency table, not read from a single field.
            info.FanWeight = FanWeight(manager);
            info.BoardTrustBase = BitConverter.ToInt16(trust, 0);
            info.BoardTrustBonus = trust[2] + trust[3] + (sbyte)trust[4] + (sbyte)trust[5];
            return info;
        }

        /// <summary>Stammdaten eines Klubs; Finanzen, Image und Unruhe im laufenden Spiel aus der Spielkopie.</summary>
        internal ClubInfo ReadClub(ClubKey key) {
            uint? address = ClubAddress(key);
            if (address == null) return null;
            uint club = address.Value;
            uint copy = ClubCopy(key);
            uint finances = copy != 0 ? copy - 0x278 : club;
            return new ClubInfo {
                Manager = 0, Key = key, Name = ReadString(club + 0x20, 20), ShortName = ReadString(club + 0x34, 4),
                City = ReadString(club + 0x38, 20), SeasonStartMoney = (int)ReadUInt32(finances + 0x488),
                HasAdsContract = ReadByte(finances + 0x819) != 0, Ads = (int)ReadUInt32(finances + 0x81C),
                HasOutfitter = ReadByte(finances + 0x829) != 0, Outfitter = (int)ReadUInt32(finances + 0x82C),
                Image = ReadByte(copy != 0 ? copy + 0x10F : club + 0x138),
                Trouble = ReadByte(copy != 0 ? copy + 0x102 : club + 0x12C)
            };
        }

        internal void SaveClubInfo(ClubInfo original, ClubInfo edited) {
            // The manager number comes from the edited object; ReadClubInfo sets it, and it stays
            // 0 for objects from ReadClub.
            int manager = edited.Manager;
            // Writes the new value as 4, 2 or 1 bytes, and only when it differs. WriteManagerField
            // updates both the live block and any mapped pool copy.
            void WriteManager(uint field, int was, int now, int size) {
                if (now != was) WriteManagerField(manager, field, size == 4 ? BitConverter.GetBytes(now)
                    : size == 2 ? BitConverter.GetBytes((ushort)now) : new[] { (byte)now });
            }
            // The rename compares the old names against the name table, so it needs the original
            // names as they were read.
            if (edited.ManagerFirstName != original.ManagerFirstName || edited.ManagerLastName != original.ManagerLastName)
                RenameManager(original, edited);
            WriteManager(0x1B99638, original.ManagerSalary, edited.ManagerSalary, 4);
            WriteManager(0x1B9963C, original.PointBonus, edited.PointBonus, 4);
            WriteManager(0x1B99640, original.CupBonus, edited.CupBonus, 4);
            WriteManager(0x1B99644, original.TitleBonus, edited.TitleBonus, 4);
            WriteManager(0x1B99648, original.GoalBonus, edited.GoalBonus, 4);
            WriteManager(0x1B9964E, original.ContractYears, edited.ContractYears, 2);
            WriteManager(0x1B99654, original.ExitClause ? 1 : 0, edited.ExitClause ? 1 : 0, 1);
            WriteManager(0x1B99650, original.ClubOption ? 1 : 0, edited.ClubOption ? 1 : 0, 1);
            WriteManager(0x1B99680, original.ManagerPrivateMoney, edited.ManagerPrivateMoney, 4);
            WriteManager(0x1B99622, original.MediaPopularity, edited.MediaPopularity, 1);
            WriteManager(0x1B99623, original.PublicPopularity, edited.PublicPopularity, 1);
            WriteManager(0x1B99624, original.FanPopularity, edited.FanPopularity, 1);
            // Only the base word of board trust is written; the bonus bytes summed by ReadClubInfo
            // are left as they are.
            WriteManager(0x1B99684, original.BoardTrustBase, edited.BoardTrustBase, 2);
            // The club fields are saved last, through the same diff rules as a plain club edit.
            SaveClub(original, edited);
        }

        /// <summary>Schreibt die Klubdaten in den Vereinssatz und, falls vorhanden, in die Spielkopie.</summary>
        internal void SaveClub(ClubInfo original, ClubInfo edited) {
            // Text fields are padded with zeros and cut to size - 1 bytes by Field.
            void WriteText(uint address, string was, string now, int size) { if (now != was) memory.Write(address, Field(now, size)); }
            void WriteByte(uint address, int was, int now) { if (now != was) memory.Write(address, new[] { (byte)now }); }
            void WriteDword(uint address, int was, int now) { if (now != was) memory.Write(address, BitConverter.GetBytes(now)); }
            void WriteFinances(uint finances) {
                WriteDword(finances + 0x488, original.SeasonStartMoney, edited.SeasonStartMoney);
                WriteDword(finances + 0x81C, original.Ads, edited.Ads);
                WriteDword(finances + 0x82C, original.Outfitter, edited.Outfitter);
            }
            // Returns before any address lookup when none of the club fields changed.
            if (edited.Image == original.Image && edited.Trouble == original.Trouble && edited.SeasonStartMoney == original.SeasonStartMoney
                && edited.Ads == original.Ads && edited.Outfitter == original.Outfitter && edited.Name == original.Name
                && edited.ShortName == original.ShortName && edited.City == original.City) return;
            uint? club = ClubAddress(edited.Key);
            uint copy = ClubCopy(edited.Key);
            // The club record receives every changed field, including its finances at the record
            // itself.
            if (club != null) {
                WriteByte(club.Value + 0x138, original.Image, edited.Image);
                WriteByte(club.Value + 0x12C, original.Trouble, edited.Trouble);
                WriteText(club.Value + 0x20, original.Name, edited.Name, 20);
                WriteText(club.Value + 0x34, original.ShortName, edited.ShortName, 4);
                WriteText(club.Value + 0x38, original.City, edited.City, 20);
                WriteFinances(club.Value);
            }
            // The in-match copy holds the name at +2 and its finance block at copy - 0x278. Short
            // name and city exist only in the record.
            if (copy != 0) {
                WriteByte(copy + 0x10F, original.Image, edited.Image);
                WriteByte(copy + 0x102, original.Trouble, edited.Trouble);
                WriteText(copy + 2, original.Name, edited.Name, 20);
                WriteFinances(copy - 0x278);
            }
        }

        int FanWeight(int manager) {
            // ManagerPerson.InForce picks the current level from the level byte and the level
            // flags. That level's competency 5 is then read.
            int level = ManagerPerson.InForce(ReadByte(ManagerField(manager, 0x1B9960B)), ReadByte(ManagerField(manager, 0x1B9ADC1)));
            byte[] competency = memory.Read(ManagerField(manager, CompetencyField(level, 5)), 2);
            int value = competency != null ? BitConverter.ToInt16(competency, 0) : 0;
            // Competency value 3 gives 3*4 + 80 = 92, and an unreadable value gives 80.
            return value * 4 + 80;
        }

        /// <summary>
        /// Each level holds 7 words, so 14 bytes, with 2 bytes per competency. Level 2, competency
        /// 5 lies at base + 28 + 10 = base + 38.
        /// </summary>
        static uint CompetencyField(int level, int competency) { return (uint)(0x1B9ADE2 + level * 14 + competency * 2); }

        /// <summary>Geburtstag, Nerven, Stufe und Kompetenzen (16 Stufen × 7 Worte) eines Managers.</summary>
        internal ManagerPerson ReadPerson(int manager) {
            // The birthday is stored as day byte, month byte and year word, in the pool block that
            // ManagerBirthday points to.
            byte[] birthday = memory.Read(ManagerBirthday(manager), 4);
            byte[] table = memory.Read(ManagerField(manager, 0x1B9ADE2), 16 * 14);
            byte[] nerves = memory.Read(ManagerField(manager, 0x1B9961A), 2);
            // Null when the birthday, competency table or nerves cannot be read. The level and
            // flag bytes fall back to 0 instead.
            if (birthday == null || table == null || nerves == null) return null;
            return new ManagerPerson {
                Manager = manager,
                Birthday = new GameDate(BitConverter.ToInt16(birthday, 2), birthday[1], birthday[0]),
                Nerves = BitConverter.ToInt16(nerves, 0),
                Level = ReadByte(ManagerField(manager, 0x1B9960B)),
                LevelFlags = ReadByte(ManagerField(manager, 0x1B9ADC1)),
                Competencies = Enumerable.Range(0, 16)
                    .Select(level => Enumerable.Range(0, Tables.Competencies.Length)
                        .Select(c => (int)BitConverter.ToInt16(table, level * 14 + c * 2)).ToArray())
                    .ToArray()
            };
        }

        internal void SavePerson(ManagerPerson original, ManagerPerson edited) {
            int manager = edited.Manager;
            // The birthday is written straight to its pool address and not through
            // WriteManagerField.
            if (!edited.Birthday.Equals(original.Birthday)) {
                GameDate date = edited.Birthday;
                byte[] year = BitConverter.GetBytes((short)date.Year);
                memory.Write(ManagerBirthday(manager), new[] { (byte)date.Day, (byte)date.Month, year[0], year[1] });
            }
            if (edited.Nerves != original.Nerves)
                WriteManagerField(manager, 0x1B9961A, BitConverter.GetBytes((short)edited.Nerves));
            if (edited.Level != original.Level)
                WriteManagerField(manager, 0x1B9960B, new[] { (byte)edited.Level });
            // Each changed competency word is written on its own, through the live block and any
            // mapped pool copy. LevelFlags is never written.
            for (int level = 0; level < 16; level++)
                for (int c = 0; c < Tables.Competencies.Length; c++)
                    if (edited.Competencies[level][c] != original.Competencies[level][c])
                        WriteManagerField(manager, CompetencyField(level, c), BitConverter.GetBytes((short)edited.Competencies[level][c]));
        }

        /// <summary>
        /// Offset 78 inside the manager's 8536-byte pool block.
        /// </summary>
        uint ManagerBirthday(int manager) { return ManagerDataOf(manager) + 78; }

        /// <summary>Benennt den Manager um; ein eindeutig passender Trainersatz (84 Byte je Eintrag) erhält die neuen Namensindizes.</summary>
        void RenameManager(ClubInfo original, ClubInfo edited) {
            // The old names are looked up without appending, so an unknown name gives -1, and the
            // trainer search is skipped when either index is not positive.
            int oldFirst = NameIndex(original.ManagerFirstName, false), oldLast = NameIndex(original.ManagerLastName, false);
            byte[] trainers = memory.Read(0xBE3940, 1500 * 84);
            // The trainer table has 1500 entries of 84 bytes. Entries 1..1499 are searched for a
            // first-name index word at 0 and a last-name index word at 2 that equal the old
            // indices.
            int[] matches = trainers == null || oldFirst <= 0 || oldLast <= 0 ? new int[0]
                : Enumerable.Range(1, 1499)
                    .Where(t => BitConverter.ToUInt16(trainers, t * 84) == oldFirst
                        && BitConverter.ToUInt16(trainers, t * 84 + 2) == oldLast).ToArray();
            // The manager's own name fields are rewritten as fixed 10- and 16-byte text, whether
            // or not a trainer entry matched.
            WriteManagerField(edited.Manager, 0x1B995E8, Field(edited.ManagerFirstName, 10));
            WriteManagerField(edited.Manager, 0x1B995F2, Field(edited.ManagerLastName, 16));
            // Only a single match is updated, and the new names are appended to the name table
            // when missing. With zero or several matches, the trainer table is left as it is.
            if (matches.Length == 1) {
                uint trainer = (uint)(0xBE3940 + matches[0] * 84);
                memory.Write(trainer, BitConverter.GetBytes((ushort)NameIndex(edited.ManagerFirstName)));
                memory.Write(trainer + 2, BitConverter.GetBytes((ushort)NameIndex(edited.ManagerLastName)));
            }
        }

        /// <summary>Die aktiven menschlichen Manager (1–4).</summary>
        internal List<int> Managers() {
            // Reads a count word and then up to four manager words at 0xB5CB90 + i*2 for i from 1.
            // Values outside 1..4 and repeats are dropped.
            List<int> managers = new List<int>();
            int count = ReadUInt16(0xB5CBCE);
            for (int i = 1; i <= count && i <= 4; i++) {
                int manager = ReadUInt16((uint)(0xB5CB90 + i * 2));
                if (manager >= 1 && manager <= 4 && !managers.Contains(manager)) managers.Add(manager);
            }
            return managers;
        }

        /// <summary>Der Manager, der gerade spielt.</summary>
        internal int ActiveManager() {
            // Reads three bytes (a used flag, a country and a number) from the same area that
            // ClubCopy scans.
            List<int> order = Managers();
            byte[] selection = memory.Read(0xA6AB10, 3);
            // With more than one manager, the one whose club equals the selected key is active.
            if (order.Count > 1 && selection != null && selection[0] != 0) {
                ClubKey next = new ClubKey(selection[1], selection[2]);
                foreach (int manager in order) if (ManagerClub(manager).Equals(next)) return manager;
            }
            // Otherwise the first listed manager is used, or 1 when none is listed.
            return order.Count > 0 ? order[0] : 1;
        }
        internal ClubKey ManagerClub(int manager) {
            // Country and number are two words in the manager block, resolved through
            // ManagerField.
            return new ClubKey(ReadUInt16(ManagerField(manager, 0x1B99606)),
                ReadUInt16(ManagerField(manager, 0x1B99608)));
        }

        /// <summary>Adresse eines Managerfeldes: live, solange der Schalter gesetzt ist, sonst im Datenpool, falls dort abgebildet.</summary>
        internal uint ManagerField(int manager, uint field) {
            // Live manager blocks are 6768 bytes apart; manager 2's copy of a field lies at field
            // + 6768.
            uint live = field + (uint)((manager - 1) * 6768);
            // A non-zero switch word at 0x1B9FFAA + manager*2 selects the live block.
            if (ReadUInt16((uint)(0x1B9FFAA + manager * 2)) > 0) return live;
            int? offset = ManagerDataOffset(field);
            // Otherwise a field mapped by ManagerDataOffset is read from the manager's 8536-byte
            // pool block. Unmapped fields always use the live address.
            return offset == null ? live : (uint)(0xA62578 + (manager - 1) * 8536 + offset.Value);
        }

        void WriteManagerField(int manager, uint field, byte[] value) {
            // Always writes the live block, whatever the switch holds, so the live copy stays
            // current for the next time ManagerField chooses it.
            memory.Write(field + (uint)((manager - 1) * 6768), value);
            int? offset = ManagerDataOffset(field);
            // A mapped field also goes to the pool, using a cloned buffer so that the two writes
            // do not share one array.
            if (offset != null) memory.Write((uint)(0xA62578 + (manager - 1) * 8536 + offset.Value), (byte[])value.Clone());
        }

        /// <summary>Lage eines Managerfeldes im Datenpool, falls abgebildet.</summary>
        static int? ManagerDataOffset(uint field) {
            // Offsets are measured from the first-name field at 0x1B995E8. Each map entry is
            // {start, pool offset, length}, and the first entry that contains the offset wins. For
            // an entry {0x10, 0x40, 8}, relative 0x12 maps to 0x42, and an offset that no entry
            // covers gives null.
            int relative = (int)field - 0x1B995E8;
            foreach (int[] block in A3Addresses.ManagerDataMap)
                if (relative >= block[0] && relative < block[0] + block[2]) return block[1] + relative - block[0];
            return null;
        }

        static byte[] Field(string text, int size) {
            // The buffer starts zero-filled and receives at most size - 1 bytes, so its last byte
            // is always NUL. "Stadion" with size 4 becomes "Sta" followed by a zero.
            byte[] field = new byte[size];
            byte[] bytes = Text.GetBytes(text);
            Array.Copy(bytes, field, Math.Min(bytes.Length, size - 1));
            return field;
        }

        /// <summary>Stadion eines Klubs, 112 Bytes.</summary>
        internal Stadium ReadStadium(ClubKey key) {
            // Null when the club has no stadium block or the 112 bytes cannot be read.
            uint? address = FindStadium(key);
            byte[] data = address == null ? null : memory.Read(address.Value, 112);
            if (data == null) return null;
            // Words in the block are read as signed 16-bit values.
            short At(int offset) { return BitConverter.ToInt16(data, offset); }
            const int TierCount = 4;
            return new Stadium {
                Address = address.Value, Name = ReadString(address.Value + StadiumOffset.Name, StadiumOffset.NameSize),
                City = ReadString(address.Value + StadiumOffset.City, StadiumOffset.CitySize),
                Vip = Enumerable.Range(0, TierCount).Select(t => (int)At(StadiumOffset.Vip + t * 2)).ToArray(),
                Seats = Enumerable.Range(0, TierCount).Select(t => (int)At(StadiumOffset.Seats + t * 2)).ToArray(),
                Standing = Enumerable.Range(0, TierCount).Select(t => (int)At(StadiumOffset.Standing + t * 2)).ToArray(),
                Condition = Enumerable.Range(0, TierCount).Select(t => (int)data[StadiumOffset.Condition + t]).ToArray(),
                TribuneBits = (ushort)At(StadiumOffset.TribuneBits), Comfort = (ushort)At(StadiumOffset.Comfort), Scoreboard = data[StadiumOffset.Scoreboard]
            };
        }

        internal void SaveStadium(Stadium original, Stadium edited) {
            // Each block that StadiumCopies yields receives the same set of changed fields.
            foreach (uint copy in StadiumCopies(edited.Address))
                WriteStadium(copy, original, edited);
        }

        /// <summary>Schreibt die geänderten Stadionfelder in einen Block.</summary>
        void WriteStadium(uint address, Stadium original, Stadium edited) {
            void WriteWord(int offset, int was, int now) { if (now != was) memory.Write(address + (uint)offset, BitConverter.GetBytes((ushort)now)); }
            // An empty name or city is never written, so clearing the field in the editor keeps
            // the old text.
            if (edited.Name != original.Name && edited.Name.Length > 0) memory.Write(address + StadiumOffset.Name, Field(edited.Name, StadiumOffset.NameSize));
            if (edited.City != original.City && edited.City.Length > 0) memory.Write(address + StadiumOffset.City, Field(edited.City, StadiumOffset.CitySize));
            // Four tiers per kind; VIP, seat and standing counts are words, and condition is one
            // byte per tier.
            for (int t = 0; t < 4; t++) {
                WriteWord(StadiumOffset.Vip + t * 2, original.Vip[t], edited.Vip[t]);
                WriteWord(StadiumOffset.Seats + t * 2, original.Seats[t], edited.Seats[t]);
                WriteWord(StadiumOffset.Standing + t * 2, original.Standing[t], edited.Standing[t]);
                if (edited.Condition[t] != original.Condition[t]) memory.Write(address + (uint)(StadiumOffset.Condition + t), new byte[] { (byte)edited.Condition[t] });
            }
            WriteWord(StadiumOffset.TribuneBits, original.TribuneBits, edited.TribuneBits);
            WriteWord(StadiumOffset.Comfort, original.Comfort, edited.Comfort);
            if (edited.Scoreboard != original.Scoreboard) memory.Write(address + StadiumOffset.Scoreboard, new[] { (byte)edited.Scoreboard });
            // Capacity is written as a whole to two separate offsets, so both copies stay equal.
            if (edited.Capacity != original.Capacity) {
                memory.Write(address + StadiumOffset.Capacity, BitConverter.GetBytes(edited.Capacity));
                memory.Write(address + StadiumOffset.Capacity2, BitConverter.GetBytes(edited.Capacity));
            }
        }

        /// <summary>
        /// Der Stadionblock selbst und, wenn das laufende Spiel dieses Stadion nutzt,
        /// dessen Kopien im Spielblock.
        /// </summary>
        IEnumerable<uint> StadiumCopies(uint stadium) {
            // The stadium block itself always comes first. The method is an iterator, so the rest
            // is read from memory only while the caller enumerates.
            yield return stadium;
            // Follows the page-holder pointer to the current page. The page is used only when its
            // first dword equals the expected vtable value.
            uint copy = ReadUInt32(ReadUInt32(StadiumAddress.PageHolder) + StadiumAddress.CurrentPage);
            if (copy == 0 || ReadUInt32(copy) != StadiumAddress.PageVtable) yield break;
            uint pageClub = ReadUInt32(copy + StadiumAddress.PageClubCopy);
            if (pageClub == 0) yield break;
            // The page's club copy holds the country at byte 260 and the number at byte 259.
            ClubKey key = new ClubKey(ReadByte(pageClub + 260), ReadByte(pageClub + 259));
            // The page blocks are yielded only when that club resolves to this same stadium.
            if (FindStadium(key) != stadium) yield break;
            yield return copy + StadiumAddress.PageSlots;
            // The shown block is added only while the page's slot word is 0.
            if (ReadUInt16(copy + StadiumAddress.PageSlot) == 0) yield return copy + StadiumAddress.PageShown;
        }

        /// <summary>Stadionblock eines Klubs: 656 Bytes je Satz bis zur Grenze bei 0xAE6304, danach 240 Bytes.</summary>
        uint? FindStadium(ClubKey key) {
            // A stadium requires an active club record.
            uint? club = ClubAddress(key);
            if (club == null) return null;
            // Uses the same serial as ClubAddress. Serials below the split word use the city
            // stadium area and size, and the rest are counted from the split in the other area.
            int serial = ReadUInt16((uint)(0xAE5EF0 + key.Country * 2)) + key.Number;
            int split = ReadUInt16(StadiumAddress.OtherFirst);
            uint address = (uint)(serial < split
                ? StadiumAddress.CityStadiums + serial * StadiumAddress.CityStadiumSize
                : StadiumAddress.OtherStadiums + (serial - split) * StadiumAddress.OtherStadiumSize);
            // A block with an empty name counts as missing. The returned address is the data part,
            // which starts at StadiumAddress.Data.
            if (ReadString(address + StadiumAddress.Data + StadiumOffset.Name, StadiumOffset.NameSize).Length <= 0) return null;
            return address + StadiumAddress.Data;
        }

        /// <summary>Fans, Vorstand und Beziehungen eines Klubs; im laufenden Spiel aus der Spielkopie.</summary>
        internal ClubIdentity ReadIdentity(ClubKey key) {
            // Null when the club record is inactive.
            uint? club = ClubAddress(key);
            if (club == null) return null;
            uint copy = ClubCopy(key);
            // Reads from the in-match copy offset when a copy exists and from the record offset
            // otherwise; fan name, maximum crowd, financial power and region always come from the
            // record.
            int Value(int recordOffset, int copyOffset) { return ReadByte((uint)(copy != 0 ? copy + copyOffset : club.Value + recordOffset)); }
            // Region is bit 1 (value 2) of the dword at +0x924. Friend and rival are signed bytes,
            // so a stored 255 reads as -1.
            return new ClubIdentity {
                Key = key, FanName = ReadString(club.Value + 0x6A, 20), FanCrowd = Value(0x11C, 0xEC), FanType = Value(0x11D, 0xED),
                MaxFanCrowd = ReadByte(club.Value + 0x876), Hooligans = Value(0x877, 0xF0), FinancialPower = ReadByte(club.Value + 0x875),
                MediaCity = Value(0x878, 0xF1) != 0, Region = (ReadUInt32(club.Value + 0x924) & 2) != 0 ? 1 : 0,
                Board = Value(0x123, 0xF5), Friend = (sbyte)Value(0x121, 0xF3), Rival = (sbyte)Value(0x122, 0xF4)
            };
        }

        /// <summary>Schreibt die geänderten Werte; eine neue Freundschaft wird auf beiden Seiten eingetragen.</summary>
        internal void SaveIdentity(ClubIdentity original, ClubIdentity edited) {
            // The record must be active; Value throws for an inactive club.
            uint club = ClubAddress(edited.Key).Value;
            if (edited.FanName != original.FanName) memory.Write(club + 0x6A, Field(edited.FanName, 20));
            // Each WriteClubField call writes only on change, to the record and to the in-match
            // copy when one exists.
            WriteClubField(edited.Key, 0x11C, 0xEC, original.FanCrowd, edited.FanCrowd);
            WriteClubField(edited.Key, 0x11D, 0xED, original.FanType, edited.FanType);
            WriteClubField(edited.Key, 0x123, 0xF5, original.Board, edited.Board);
            WriteClubField(edited.Key, 0x122, 0xF4, original.Rival, edited.Rival);
            WriteClubField(edited.Key, 0x877, 0xF0, original.Hooligans, edited.Hooligans);
            WriteClubField(edited.Key, 0x878, 0xF1, original.MediaCity ? 1 : 0, edited.MediaCity ? 1 : 0);
            if (edited.MaxFanCrowd != original.MaxFanCrowd) memory.Write(club + 0x876, new[] { (byte)edited.MaxFanCrowd });
            if (edited.FinancialPower != original.FinancialPower) memory.Write(club + 0x875, new[] { (byte)edited.FinancialPower });
            // Only bit 1 of the flags dword changes, and the other bits are read and kept.
            if (edited.Region != original.Region)
                memory.Write(club + 0x924, BitConverter.GetBytes((ReadUInt32(club + 0x924) & ~2u) | (edited.Region == 1 ? 2u : 0u)));
            if (edited.Friend == original.Friend) return;
            // The edited club now points to its new friend, and -1 is stored as byte 255.
            WriteFriend(edited.Key, original.Friend, edited.Friend);
            // The old friend's back reference is cleared only if it still points here. When the
            // old friend was -1, EndFriendship returns at once.
            EndFriendship(new ClubKey(edited.Key.Country, original.Friend), edited.Key.Number);
            if (edited.Friend < 0) return;
            ClubKey other = new ClubKey(edited.Key.Country, edited.Friend);
            ClubIdentity partner = ReadIdentity(other);
            if (partner == null) return;
            // If the new partner had another friend, that club's reference to the partner is
            // cleared. Example: club 5 moves from 7 to 9, and 9 was friends with 12, so 7 and 12
            // drop their links and 9 then points to 5.
            if (partner.Friend != edited.Key.Number) EndFriendship(new ClubKey(edited.Key.Country, partner.Friend), edited.Friend);
            // Friendships stay within one country, so the partner's friend number is this club's
            // number.
            WriteFriend(other, partner.Friend, edited.Key.Number);
        }

        void WriteFriend(ClubKey key, int was, int now) { WriteClubField(key, 0x121, 0xF3, was, now); }

        /// <summary>Die alte Beziehung abräumen, bevor eine neue beginnt — sonst bleiben einseitige Verweise.</summary>
        void EndFriendship(ClubKey club, int partner) {
            // Negative numbers mean no club, and a club never ends a friendship with itself.
            if (club.Number < 0 || club.Number == partner) return;
            ClubIdentity identity = ReadIdentity(club);
            // Writes -1 only when the club's friend still equals partner, so other relations are
            // left untouched.
            if (identity != null && identity.Friend == partner) WriteFriend(club, partner, -1);
        }

        void WriteClubField(ClubKey key, int recordOffset, int copyOffset, int was, int now) {
            // Nothing happens when the value is unchanged or the record is inactive.
            if (now == was) return;
            uint? club = ClubAddress(key);
            if (club == null) return;
            // The value is truncated to one byte, so -1 is stored as 255. The same byte goes to
            // the record and to the copy.
            byte[] single = new[] { (byte)now };
            memory.Write(club.Value + (uint)recordOffset, single);
            uint copy = ClubCopy(key);
            if (copy != 0) memory.Write(copy + (uint)copyOffset, single);
        }

        /// <summary>Finanzblöcke: die Spielkopie zuerst, dann der Vereinssatz.</summary>
        List<uint> FinanceBlocks(ClubKey key) {
            // Empty when the club is inactive. Otherwise the copy's finance block comes first when
            // it exists and the record always comes last, so blocks[0] is the block read for
            // values and the last block is always the record.
            List<uint> blocks = new List<uint>();
            uint? club = ClubAddress(key);
            if (club == null) return blocks;
            uint copy = ClubCopy(key);
            if (copy != 0) blocks.Add(copy - 0x278);
            blocks.Add(club.Value);
            return blocks;
        }

        internal ClubFinances ReadFinances(ClubKey key) {
            List<uint> blocks = FinanceBlocks(key);
            if (blocks.Count == 0) return null;
            uint primary = blocks[0];
            // The overdraft limit is a word in units of 100000, read from the primary block. The
            // listed flag is bit 0 of +0x924 in the club record.
            ClubFinances finances = new ClubFinances {
                Key = key,
                Overdraft = ReadUInt16(primary + 0x768) * 100000,
                IsPublic = (ReadUInt32(blocks[blocks.Count - 1] + 0x924) & 1) != 0
            };
            // Only loans of the primary block are counted and summed.
            foreach (long balance in RunningLoans(primary)) { finances.LoanCount++; finances.LoanTotal += balance; }
            return finances;
        }

        internal void SaveFinances(ClubFinances original, ClubFinances edited) {
            if (edited.Overdraft == original.Overdraft) return;
            // Division truncates, so 250000 is stored as 2 and reads back as 200000. The same word
            // is written to every finance block.
            byte[] credit = BitConverter.GetBytes((ushort)(edited.Overdraft / 100000));
            foreach (uint block in FinanceBlocks(edited.Key)) memory.Write(block + 0x768, credit);
        }

        /// <summary>Hebt laufende Kredite auf und schreibt ihre Beträge dem Vereinskonto gut. Liefert die Summe des ersten Blocks.</summary>
        internal long ForgiveLoans(ClubKey key) {
            long primary = 0;
            List<uint> blocks = FinanceBlocks(key);
            for (int block = 0; block < blocks.Count; block++) {
                uint finances = blocks[block];
                // Eight loan slots of 24 bytes at +0x590. A slot is running when bit 0 of its byte
                // 15 is set, and its 64-bit amount is at the start.
                byte[] loans = memory.Read(finances + 0x590, 8 * 24);
                if (loans == null) continue;
                long restored = 0;
                for (int slot = 0; slot < 8; slot++) {
                    int record = slot * 24;
                    if ((loans[record + 15] & 1) == 0) continue;
                    restored += BitConverter.ToInt64(loans, record);
                    uint address = (uint)(finances + 0x590 + record);
                    // Both the amount and the whole byte 15 are zeroed, which clears the running
                    // bit.
                    memory.Write(address, new byte[8]);
                    memory.Write(address + 15, new byte[1]);
                }
                if (restored != 0) {
                    // The freed sum is added to the 64-bit balance at +0x488; an unreadable
                    // balance counts as 0.
                    byte[] balance = memory.Read(finances + 0x488, 8) ?? new byte[8];
                    memory.Write(finances + 0x488, BitConverter.GetBytes(BitConverter.ToInt64(balance, 0) + restored));
                }
                // Each block is processed on its own slots, and only the primary block's sum is
                // returned.
                if (block == 0) primary = restored;
            }
            return primary;
        }

        IEnumerable<long> RunningLoans(uint finances) {
            // Same slot layout as ForgiveLoans. The iterator reads memory only when enumerated.
            byte[] loans = memory.Read(finances + 0x590, 8 * 24);
            if (loans == null) yield break;
            for (int slot = 0; slot < 8; slot++) {
                int record = slot * 24;
                if ((loans[record + 15] & 1) == 0) continue;
                yield return BitConverter.ToInt64(loans, record);
            }
        }

        /// <summary>Anlagen des Klubs, 24 Bytes je Platz.</summary>
        internal List<Investment> ReadInvestments(ClubKey key) {
            List<Investment> investments = new List<Investment>();
            List<uint> blocks = FinanceBlocks(key);
            if (blocks.Count == 0) return investments;
            // Six slots of 24 bytes at +0x650 of the primary block. A slot is occupied when bit 0
            // of byte 19 is set.
            byte[] records = memory.Read(blocks[0] + 0x650, 6 * 24);
            if (records == null) return investments;
            for (int slot = 0; slot < 6; slot++) {
                int record = slot * 24;
                if ((records[record + 19] & 1) == 0) continue;
                // Paid and base are 64-bit values at 0 and 8, the index at purchase is a word at
                // 16, and the partner is byte 18.
                investments.Add(new Investment {
                    Slot = slot, Paid = BitConverter.ToInt64(records, record), Base = BitConverter.ToInt64(records, record + 8),
                    IndexAtPurchase = BitConverter.ToInt16(records, record + 16), Partner = records[record + 18]
                });
            }
            return investments;
        }

        /// <summary>
        /// Kursindizes der Anlagepartner.
        /// </summary>
        internal int[] ReadInvestmentIndices() {
            // One dword per partner from 0xB5CC8C; the count comes from Tables.InvestmentPartners.
            int[] indices = new int[Tables.InvestmentPartners.Length];
            for (int partner = 0; partner < indices.Length; partner++)
                indices[partner] = (int)ReadUInt32((uint)(0xB5CC8C + partner * 4));
            return indices;
        }

        internal void SaveInvestmentIndices(int[] original, int[] edited) {
            // Iterates over the edited array's length and writes only partners whose index
            // changed.
            for (int partner = 0; partner < edited.Length; partner++)
                if (edited[partner] != original[partner]) memory.Write((uint)(0xB5CC8C + partner * 4),
                    BitConverter.GetBytes(edited[partner]));
        }

        /// <summary>Setzt den Anlagewert über die Basis zum heutigen Index des Partners.</summary>
        internal void SetInvestmentValue(ClubKey key, Investment investment, long value) {
            // Reads the partner's current index; Investment.BaseFor computes the base that gives
            // value at that index.
            int index = (int)ReadUInt32((uint)(0xB5CC8C + investment.Partner * 4));
            byte[] bytes = BitConverter.GetBytes(investment.BaseFor(value, index));
            // The base at offset 8 of the same slot is written in every finance block.
            foreach (uint finances in FinanceBlocks(key))
                memory.Write(InvestmentSlot(finances, investment.Slot) + 8, bytes);
        }

        /// <summary>Neue Anlage im ersten freien Platz, in allen Finanzblöcken.</summary>
        internal int AddInvestment(ClubKey key, int partner, long amount) {
            List<uint> blocks = FinanceBlocks(key);
            if (blocks.Count == 0) return -1;
            // Occupied slots are taken from the primary block only, and the chosen slot is then
            // written in every block.
            HashSet<int> taken = new HashSet<int>(ReadInvestments(key).Select(i => i.Slot));
            // FirstOrDefault gives 0 when every slot is taken, so the next check finds slot 0
            // taken and returns -1.
            int slot = Enumerable.Range(0, 6).FirstOrDefault(s => !taken.Contains(s));
            if (taken.Contains(slot)) return -1;
            uint index = ReadUInt32((uint)(0xB5CC8C + partner * 4));
            // With words 12 and 4 the value is min(12, 30) + (4 % 3)*30 - 30 = 12.
            int month = Math.Min(ReadInt16(0xB5CBDA), 30) + ReadInt16(0xB5CBDC) % 3 * 30 - 30;
            byte[] record = new byte[24];
            // The record mirrors the ReadInvestments layout: amount as paid and as base, index
            // truncated to a word, partner byte, occupied flag 1, and the computed word at 20.
            BitConverter.GetBytes(amount).CopyTo(record, 0);        // bezahlt ↔ eingesetzt
            BitConverter.GetBytes(amount).CopyTo(record, 8);
            BitConverter.GetBytes((short)index).CopyTo(record, 16);
            record[18] = (byte)partner;
            record[19] = 1;
            BitConverter.GetBytes((short)month).CopyTo(record, 20);
            foreach (uint finances in blocks)
                memory.Write(InvestmentSlot(finances, slot), record);
            return slot;
        }

        static uint InvestmentSlot(uint finances, int slot) {
            return finances + (uint)(0x650 + slot * 24);
        }

        /// <summary>
        /// Five signed words from a small fixed block; each is 0 when unreadable.
        /// </summary>
        internal InterestRates ReadRates() => new InterestRates {
            Interest = ReadInt16(0xB5CC80), Overdraft = ReadInt16(0xB5CC84),
            Savings = ReadInt16(0xB5CC82), Loan = ReadInt16(0xB5CC86), Deposit = ReadInt16(0xB5CC8A)
        };

        internal void SaveRates(InterestRates original, InterestRates edited) {
            // Each rate is written as a signed word, and only when it changed.
            void WriteWord(uint address, int was, int now) { if (now != was) memory.Write(address, BitConverter.GetBytes((short)now)); }
            WriteWord(0xB5CC80, original.Interest, edited.Interest);
            WriteWord(0xB5CC84, original.Overdraft, edited.Overdraft);
            WriteWord(0xB5CC82, original.Savings, edited.Savings);
            WriteWord(0xB5CC86, original.Loan, edited.Loan);
            WriteWord(0xB5CC8A, original.Deposit, edited.Deposit);
        }

        /// <summary>Spielerindizes der Transferliste.</summary>
        internal List<int> TransferListPlayers() {
            List<int> players = new List<int>();
            // Count word at 0x1C49298, accepted only in 1..400. Records of 28 bytes start at
            // 0x1C492A0, and each begins with a player index word.
            int count = ReadInt16(0x1C49298);
            if (count <= 0 || count > 400) return players;
            byte[] records = memory.Read(0x1C492A0, count * 28);
            if (records != null)
                for (int slot = 0; slot < count; slot++) players.Add(BitConverter.ToInt16(records, slot * 28));
            return players;
        }

        void SetTransferListed(Player player, bool listed) {
            List<int> players = TransferListPlayers();
            int slot = players.IndexOf(player.Index);
            // The count word lies at state + 32 and the records at state + 40, the same addresses
            // TransferListPlayers reads.
            uint state = 0x1C49278, records = state + 40;
            int size = 28;
            // Appends only when the player is not listed yet and fewer than 400 players are
            // listed. The new record goes directly after the last one.
            if (listed && slot < 0 && players.Count < 400) {
                byte[] record = new byte[size];
                BitConverter.GetBytes((short)player.Index).CopyTo(record, 0);
                record[2] = (byte)player.ClubCountry;
                BitConverter.GetBytes((short)player.ClubNumber).CopyTo(record, 4);
                record[6] = (byte)player.Position;
                record[7] = (byte)player.Strength;
                record[8] = (byte)player.Strength;
                // Offset 10 gets the same signed word that Today adds to the day index, and bytes
                // 12..15 get fixed values.
                BitConverter.GetBytes((short)ReadInt16(0xB5CBD4)).CopyTo(record, 10);
                record[12] = 1; record[13] = 3;
                BitConverter.GetBytes((short)100).CopyTo(record, 14);
                memory.Write(records + (uint)(players.Count * size), record);
                memory.Write(state + 32, BitConverter.GetBytes((short)(players.Count + 1)));
            } else if (!listed && slot >= 0) {
                // Removal copies the records before and after the slot into a zeroed buffer of the
                // same size. With 5 records and slot 1, records 2..4 move up and the fifth
                // position is zeroed.
                byte[] rest = memory.Read(records, players.Count * size);
                byte[] compacted = new byte[players.Count * size];
                Array.Copy(rest, 0, compacted, 0, slot * size);
                Array.Copy(rest, (slot + 1) * size, compacted, slot * size, (players.Count - slot - 1) * size);
                memory.Write(records, compacted);
                // The count drops by one after the records are rewritten.
                memory.Write(state + 32, BitConverter.GetBytes((short)(players.Count - 1)));
            }
        }

        /// <summary>Börse: Aktiensätze zu je 264 Bytes.</summary>
        internal List<StockQuote> ReadStocks() {
            List<StockQuote> stocks = new List<StockQuote>();
            // Count dword, accepted only in 1..1000; records of 264 bytes start at 0x8BE43C.
            int count = (int)ReadUInt32(0x8BE428);
            if (count <= 0 || count > 1000) return stocks;
            byte[] data = memory.Read(0x8BE43C, count * 264);
            if (data == null) return stocks;
            for (int stock = 0; stock < count; stock++) {
                int record = stock * 264;
                int country = BitConverter.ToInt16(data, record + 28);
                int today = BitConverter.ToInt16(data, record + 36);
                // The name is 28 bytes cut at the first NUL. A negative country word means no
                // club, and shares is a dword at 32.
                stocks.Add(new StockQuote {
                    Index = stock,
                    Name = Text.GetString(data, record, 28).Split('\0')[0],
                    Club = country >= 0 ? new ClubKey(country, BitConverter.ToInt16(data, record + 30)) : null,
                    Shares = BitConverter.ToInt32(data, record + 32),
                    Price = today >= 0 && today < 52 ? BitConverter.ToSingle(data, record + 56 + today * 4) : 0
                });
            }
            return stocks;
        }

        /// <summary>Bringt einen Klub an die Börse: neuer Aktiensatz, falls keiner besteht, und Börsenflag im Vereinssatz.</summary>
        internal bool MakePublic(ClubKey key, int shares, float price) {
            // Fails when the club is inactive or bit 0 of its flags at +0x924 is already set.
            uint? club = ClubAddress(key);
            if (club == null) return false;
            uint flags = ReadUInt32(club.Value + 0x924);
            if ((flags & 1) != 0) return false;   // schon notiert
            // A stock record is created only when no existing record names this club; otherwise
            // only the flag is set.
            if (!ReadStocks().Any(s => s.Club.Equals(key))) {
                int count = (int)ReadUInt32(0x8BE428);
                // The list must be non-empty and hold fewer than 250 records before one is
                // appended.
                if (count <= 0 || count >= 250) return false;
                byte[] stock = new byte[264];
                byte[] name = Text.GetBytes(ClubName(key));
                // At most 27 name bytes are copied, so byte 27 stays 0 and ends the name.
                Array.Copy(name, stock, Math.Min(name.Length, 27));
                BitConverter.GetBytes((short)key.Country).CopyTo(stock, 28);
                BitConverter.GetBytes((short)key.Number).CopyTo(stock, 30);
                BitConverter.GetBytes(shares).CopyTo(stock, 32);
                // The current index is set to 50, and every one of the 52 price entries gets the
                // start price, so any index reads the same price.
                BitConverter.GetBytes((short)50).CopyTo(stock, 36);
                BitConverter.GetBytes(Math.Min(shares, 2100)).CopyTo(stock, 40);
                BitConverter.GetBytes(price).CopyTo(stock, 48);
                BitConverter.GetBytes(price).CopyTo(stock, 52);
                for (int t = 0; t < 52; t++) BitConverter.GetBytes(price).CopyTo(stock, 56 + t * 4);
                // The record is written at the end of the list before the count is raised.
                memory.Write((uint)(0x8BE43C + count * 264), stock);
                memory.Write(0x8BE428, BitConverter.GetBytes(count + 1));
            }
            // The listed bit is set after the stock record exists.
            memory.Write(club.Value + 0x924, BitConverter.GetBytes(flags | 1));
            return true;
        }

        /// <summary>Setzt den heutigen Kurs.</summary>
        internal void SetStockPrice(int stock, float price) {
            // The stock index is not checked. The price is written only when the record's current
            // index is within 0..51.
            uint record = (uint)(0x8BE43C + stock * 264);
            int today = ReadInt16(record + 36);
            if (today >= 0 && today < 52)
                memory.Write(record + 56 + (uint)(today * 4), BitConverter.GetBytes(price));
        }

        /// <summary>
        /// Each manager's depot is 884 bytes, with 50 occupancy bytes at 32 and 16-byte slots from
        /// 84.
        /// </summary>
        static uint DepotOf(int manager) { return (uint)(0x8DC6E0 + (manager - 1) * 884); }
        static uint DepotSlot(int manager, int slot) { return DepotOf(manager) + (uint)(84 + slot * 16); }

        /// <summary>Posten des Aktiendepots; leere Plätze erscheinen nicht.</summary>
        internal List<DepotPosition> ReadDepot(int manager) {
            List<DepotPosition> positions = new List<DepotPosition>();
            byte[] depot = memory.Read(DepotOf(manager), 884);
            if (depot == null) return positions;
            // A slot appears only when its occupancy byte is non-zero; stock and shares are ints,
            // and the purchase price is a float at 4.
            for (int slot = 0; slot < 50; slot++) {
                if (depot[32 + slot] == 0) continue;
                int record = 84 + slot * 16;
                positions.Add(new DepotPosition {
                    Slot = slot, Stock = BitConverter.ToInt32(depot, record),
                    PurchasePrice = BitConverter.ToSingle(depot, record + 4),
                    Shares = BitConverter.ToInt32(depot, record + 8)
                });
            }
            return positions;
        }

        /// <summary>Schreibt eine Depotposition; ohne Platz wird der letzte freie genommen.</summary>
        internal int SavePosition(int manager, DepotPosition position) {
            int slot = position.Slot;
            // A negative slot means "new": the highest-numbered free slot is chosen, so with slots
            // 48 and 49 in use, slot 47 is taken.
            if (slot < 0) {
                byte[] used = memory.Read(DepotOf(manager) + 32, 50);
                if (used == null) return -1;
                slot = Enumerable.Range(0, 50).Reverse().Where(i => used[i] == 0).DefaultIfEmpty(-1).First();
                // Returns -1 when the occupancy bytes cannot be read or no slot is free.
                if (slot < 0) return -1;
            }
            byte[] record = new byte[16];
            BitConverter.GetBytes(position.Stock).CopyTo(record, 0);
            BitConverter.GetBytes(position.PurchasePrice).CopyTo(record, 4);
            BitConverter.GetBytes(position.Shares).CopyTo(record, 8);
            // A given slot is overwritten without checking its occupancy, and then marked
            // occupied.
            memory.Write(DepotSlot(manager, slot), record);
            memory.Write(DepotOf(manager) + 32 + (uint)slot, new byte[] { 1 });
            return slot;
        }

        internal void RemovePosition(int manager, int slot) {
            // The occupancy byte is cleared first, and then the 16-byte record is zeroed.
            memory.Write(DepotOf(manager) + 32 + (uint)slot, new byte[1]);   // Belegung 0
            memory.Write(DepotSlot(manager, slot), new byte[16]);
        }

        /// <summary>
        /// Career blocks are 2164 bytes per manager, and pool blocks 8536 bytes; the pool base is
        /// the same one ManagerField maps into.
        /// </summary>
        static uint CareerOf(int manager) { return (uint)(0xA4DE78 + (manager - 1) * 2164); }
        static uint ManagerDataOf(int manager) { return (uint)(0xA62578 + (manager - 1) * 8536); }

        internal ManagerCareer ReadCareer(int manager) {
            uint career = CareerOf(manager), data = ManagerDataOf(manager);
            // Twenty bytes at pool +0x23C; unreadable totals count as zeros.
            byte[] totals = memory.Read(data + 0x23C, 20) ?? new byte[20];
            ManagerCareer record = new ManagerCareer {
                Manager = manager,
                Titles = A3Addresses.CareerTitles.Select(t => ReadInt16(career + (uint)t.Key)).ToArray(),
                Dismissed = ReadInt16(career + 0x1BA),
                Resigned = ReadInt16(career + 0x1BC),
                Stations = ReadByte(career + 0x1C2),
                Years = ReadInt16(ManagerField(manager, 0x1B99620))
            };
            // Entry 0 holds overall games and wins as dwords. Entries 1..3 are word pairs, so
            // entry 2's games are at 12 and its wins at 14.
            record.Games[0] = BitConverter.ToInt32(totals, 0); record.Wins[0] = BitConverter.ToInt32(totals, 4);
            for (int i = 1; i < 4; i++) { record.Games[i] = BitConverter.ToInt16(totals, 8 + (i - 1) * 4);
                record.Wins[i] = BitConverter.ToInt16(totals, 10 + (i - 1) * 4); }
            return record;
        }

        internal void SaveCareer(ManagerCareer original, ManagerCareer edited) {
            // Words and dwords are written only on change, in the same layout that ReadCareer
            // reads.
            void Word(uint address, int was, int now) { if (now != was) memory.Write(address, BitConverter.GetBytes((short)now)); }
            void Dword(uint address, int was, int now) { if (now != was) memory.Write(address, BitConverter.GetBytes(now)); }
            uint career = CareerOf(edited.Manager), data = ManagerDataOf(edited.Manager);
            // Title counts are compared by position in CareerTitles, so both arrays must follow
            // that order.
            for (int i = 0; i < A3Addresses.CareerTitles.Length; i++)
                Word(career + (uint)A3Addresses.CareerTitles[i].Key, original.Titles[i], edited.Titles[i]);
            Word(career + 0x1BA, original.Dismissed, edited.Dismissed);
            Word(career + 0x1BC, original.Resigned, edited.Resigned);
            if (edited.Years != original.Years)   // auch die Pool-Kopie
                WriteManagerField(edited.Manager, 0x1B99620, BitConverter.GetBytes((short)edited.Years));
            Dword(data + 0x23C, original.Games[0], edited.Games[0]);
            Dword(data + 0x23C + 4, original.Wins[0], edited.Wins[0]);
            for (int i = 1; i < 4; i++) {
                Word(data + (uint)(0x23C + 8 + (i - 1) * 4), original.Games[i], edited.Games[i]);
                Word(data + (uint)(0x23C + 10 + (i - 1) * 4), original.Wins[i], edited.Wins[i]);
            }
        }

        /// <summary>Schalter für Entlassungen.</summary>
        internal bool ReadDismissals() { return ReadByte(0xB5D158) != 0; }
        /// <summary>
        /// Writes 1 or 0 unconditionally to the single switch byte.
        /// </summary>
        internal void SaveDismissals(bool on) { memory.Write(0xB5D158, new[] { (byte)(on ? 1 : 0) }); }

        /// <summary>
        /// Signed word, or 0 when unreadable.
        /// </summary>
        int ReadInt16(uint address) { byte[] data = memory.Read(address, 2); return data == null ? 0 : BitConverter.ToInt16(data, 0); }

        internal ClubBoard ReadBoard(ClubKey key) {
            uint? address = ClubAddress(key);
            if (address == null) return null;
            uint club = address.Value;
            // President and opposition each take 8 bytes: a first-name index word, a last-name
            // index word and a 4-byte date. The founding date is at +0x920, and the four
            // statistics are dwords.
            return new ClubBoard {
                Key = key,
                President = ReadBoardMember(club + 0x8F0),
                Opposition = ReadBoardMember(club + 0x8F8),
                Founded = ReadDate(club + 0x920),
                Goals = (int)ReadUInt32(club + 0x87C), Conceded = (int)ReadUInt32(club + 0x880),
                Games = (int)ReadUInt32(club + 0x884), Points = (int)ReadUInt32(club + 0x888)
            };
        }

        internal void SaveBoard(ClubBoard original, ClubBoard edited) {
            // The record must be active; Value throws for an inactive club.
            uint club = ClubAddress(edited.Key).Value;
            void WriteDword(int offset, int was, int now) { if (now != was) memory.Write(club + (uint)offset, BitConverter.GetBytes(now)); }
            WriteBoardMember(club + 0x8F0, original.President, edited.President);
            WriteBoardMember(club + 0x8F8, original.Opposition, edited.Opposition);
            if (!edited.Founded.Equals(original.Founded)) WriteDate(club + 0x920, edited.Founded);
            WriteDword(0x87C, original.Goals, edited.Goals);
            WriteDword(0x880, original.Conceded, edited.Conceded);
            WriteDword(0x884, original.Games, edited.Games);
            WriteDword(0x888, original.Points, edited.Points);
        }

        BoardMember ReadBoardMember(uint address) {
            return new BoardMember { FirstName = ReadName(ReadUInt16(address)), LastName = ReadName(ReadUInt16(address + 2)), Birthday = ReadDate(address + 4) };
        }

        void WriteBoardMember(uint address, BoardMember was, BoardMember now) {
            // A changed name is looked up by text and appended to the name table when missing, and
            // the index word is then rewritten.
            if (now.FirstName != was.FirstName) WriteNameIndex(address, NameIndex(now.FirstName));
            if (now.LastName != was.LastName) WriteNameIndex(address + 2, NameIndex(now.LastName));
            if (!now.Birthday.Equals(was.Birthday)) WriteDate(address + 4, now.Birthday);
        }

        GameDate ReadDate(uint address) {
            // Layout: day byte, month byte, unsigned year word. An unreadable date becomes day 0,
            // month 0, year 0.
            byte[] data = memory.Read(address, 4) ?? new byte[4];
            return new GameDate(BitConverter.ToUInt16(data, 2), data[1], data[0]);
        }

        void WriteDate(uint address, GameDate date) {
            // The year is written low byte first, matching the little-endian word that ReadDate
            // reads.
            memory.Write(address, new[] { (byte)date.Day, (byte)date.Month, (byte)date.Year, (byte)(date.Year >> 8) });
        }

        /// <summary>Partnerklub für den Nachwuchs; 255 oder ein nicht besetzter Platz heißt ohne Partnerklub.</summary>
        internal ClubKey? AmateurClub(ClubKey club) {
            uint? address = ClubAddress(club);
            if (address == null) return null;
            // The byte at +0x873 is a club number in the same country, and 255 means none.
            int number = ReadByte(address.Value + 0x873);
            if (number == 255) return null;
            ClubKey amateur = new ClubKey(club.Country, number);
            // A partner number whose record is inactive also gives null.
            return ClubAddress(amateur) == null ? null : amateur;
        }

        /// <summary>Alle besetzten Plätze eines Landes: Nummer und Name.</summary>
        internal List<KeyValuePair<int, string>> CountryClubs(int country) {
            List<KeyValuePair<int, string>> clubs = new List<KeyValuePair<int, string>>();
            // Tries every number from 0 to 255 and skips inactive records.
            for (int number = 0; number < 256; number++) {
                uint? address = ClubAddress(new ClubKey(country, number));
                if (address == null) continue;
                // The scan ends at the first active record whose country byte at +0x12D differs
                // from country. Later numbers are not listed even if they match.
                if (ReadByte(address.Value + 0x12D) != country) break;
                clubs.Add(new KeyValuePair<int, string>(number, ReadString(address.Value + 0x20, 20)));
            }
            return clubs;
        }

        /// <summary>Die Spielkopie des Klubsatzes; 0, wenn keine besteht.</summary>
        internal uint ClubCopy(ClubKey key) {
            // Six 12-byte entries from 0xA6AB10. An entry counts when its first byte is non-zero,
            // bytes 1 and 2 hold country and number, and the copy pointer is at +8.
            byte[] path = memory.Read(0xA6AB10, 72);
            if (path == null) return 0;
            for (int segment = 0; segment < 6; segment++) {
                int record = segment * 12;
                if (path[record] != 0 && path[record + 1] == key.Country && path[record + 2] == key.Number)
                    return BitConverter.ToUInt32(path, record + 8);
            }
            // The first matching entry wins, and 0 means the club has no in-match copy.
            return 0;
        }

        /// <summary>
        /// Single-byte code page 1252, so each character is one byte and the byte limits in Field
        /// and ReadString are also character limits.
        /// </summary>
        readonly static System.Text.Encoding Text = System.Text.Encoding.GetEncoding(1252);

        /// <summary>
        /// Unreadable bytes count as 0.
        /// </summary>
        int ReadByte(uint address) { var data = memory.Read(address, 1); return data == null ? 0 : data[0]; }
        uint ReadUInt32(uint address) { var data = memory.Read(address, 4); return data == null ? 0 : BitConverter.ToUInt32(data, 0); }
        int ReadUInt16(uint address) { var data = memory.Read(address, 2); return data == null ? 0 : BitConverter.ToUInt16(data, 0); }
        /// <summary>
        /// Reads a fixed-length field and cuts it at the first NUL, or keeps the whole field when
        /// there is none. Surrounding whitespace is trimmed, and an unreadable field gives an empty
        /// string.
        /// </summary>
        string ReadString(uint address, int length) {
            var data = memory.Read(address, length);
            if (data == null) return "";
            int end = Array.IndexOf(data, (byte)0);
            return Text.GetString(data, 0, end < 0 ? data.Length : end).Trim();
        }
    }
}
