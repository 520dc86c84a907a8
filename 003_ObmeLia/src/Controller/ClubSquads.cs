/*
 * Reads club records from a table in the target process's memory, builds each club's player id
 * list and youth list, and can move a youth player between age groups by rewriting the club's
 * youth record. Clubs yields Entry objects. An Entry's Index locates both its fixed club record
 * and its youth record, while its Country and Id select a working copy through
 * ClubRecords.WorkingCopies. SquadIds prefers the working copy, where squad entries are pointers
 * to player data, and falls back to the fixed record, where ids are stored inline.
 * PlayerWorkingCopies scans a cache of player slots and maps ids to copy addresses. Counts read
 * from memory are clamped to configured capacities before ids are read.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObmeLia.Model;
using AnstossTrainer.Shared;
using Country = ObmeLia.Model.PlayerEnums.Country;

#endregion

namespace ObmeLia.Controller {
  /// <summary>
  /// Liste der Vereine und ihrer Kader. Jeder Verein hat einen festen Eintrag mit Name, Kennung und
  /// Land; der Kader wird aus der Arbeitskopie oder aus dem festen Eintrag gelesen, die Jugend aus der
  /// Jugendtabelle.
  /// </summary>
  internal static class ClubSquads {
    /// <summary>
    /// Index is the slot position in both the club record table and the youth table, while Country
    /// and Id together identify the club when a working copy is looked up.
    /// </summary>
    internal sealed class Entry {
      public int Index { get; set; }
      public Country Country { get; set; }
      public byte Id { get; set; }
      public string Name { get; set; }
      /// <summary>
      /// Id is a byte widened for the comparison, so an id above 255 never matches.
      /// </summary>
      public bool Is(Country country, ushort id) { return Country == country && Id == id; }
      public override string ToString() { return Name; }
    }

    /// <summary>
    /// Walks every record slot and returns an empty list when no addresses are known. Slots with a
    /// failed read, an empty name, a Vacant country or a byte that is not a defined Country member
    /// are skipped, so Index keeps the slot position and the list can have gaps.
    /// </summary>
    internal static List<Entry> Clubs(ProcessMemory memory, FixedAddresses fixedAddresses) {
      List<Entry> result = new List<Entry>();
      if (fixedAddresses == null) return result;
      // ISO-8859-1 maps each byte to exactly one character, so the name decodes byte for byte.
      Encoding latin = Encoding.GetEncoding("iso-8859-1");
      uint table = fixedAddresses.Runtime(memory, Settings.ClubRecordTableOffset);
      for (int index = 0; index < Settings.ClubRecordCount; index++) {
        uint record = table + (uint)index * Settings.ClubRecordStride;
        byte[] nameBytes = memory.ReadBytesAtAddress(record, 19);
        byte[] idBytes = memory.ReadBytesAtAddress(record + Settings.ClubRecordIdOffset, 1);
        byte[] countryBytes = memory.ReadBytesAtAddress(record + Settings.ClubRecordCountryOffset, 1);
        if (nameBytes == null || idBytes == null || countryBytes == null) continue;
        // The name field is 19 bytes cut at the first NUL; a name filling all 19 bytes is kept
        // whole.
        string name = latin.GetString(nameBytes).Split('\0')[0];
        Country country = (Country)countryBytes[0];
        if (name.Length == 0 || country == Country.Vacant || !Enum.IsDefined(typeof(Country), country)) continue;
        result.Add(new Entry { Index = index, Country = country, Id = idBytes[0], Name = name });
      }
      return result;
    }

    /// <summary>Kader eines Vereins: Vertrags- und Amateurspieler.</summary>
    internal static List<ushort> SquadIds(ProcessMemory memory, FixedAddresses fixedAddresses, Entry club, bool fromRecord = false) {
      int squadCount;
      return SquadIds(memory, fixedAddresses, club, out squadCount, fromRecord);
    }

    /// <summary>
    /// wie SquadIds, gibt aber auch die Zahl der Vertragsspieler vor den Amateuren zurueck.
    /// </summary>
    internal static List<ushort> SquadIds(ProcessMemory memory, FixedAddresses fixedAddresses, Entry club, out int squadCount, bool fromRecord = false) {
      // Set before any return so the out value is always assigned. It marks where the amateurs
      // start in the returned list: with 3 contract players and 2 amateurs the list has 5 ids and
      // squadCount is 3.
      squadCount = 0;
      if (fixedAddresses == null) return new List<ushort>();
      // Arbeitskopie zuerst; mit fromRecord wird nur der feste Vereinseintrag gelesen.
      uint workingCopy = fromRecord ? 0 : ClubRecords.WorkingCopies(memory, fixedAddresses, club.Country, club.Id).FirstOrDefault();
      if (workingCopy != 0) {
        // In the working copy the squad count is 16 bits and the amateur count one byte, each
        // clamped to its capacity; the entries are 4-byte pointers to the player data holding the
        // id.
        List<ushort> squad = PointedIds(memory, workingCopy + Settings.ClubSquadOffset,
          Count(memory, workingCopy + Settings.ClubSquadCountOffset, 2, Settings.ClubSquadCapacity));
        squadCount = squad.Count;
        squad.AddRange(PointedIds(memory, workingCopy + Settings.ClubAmateursOffset,
          Count(memory, workingCopy + Settings.ClubAmateurCountOffset, 1, Settings.ClubAmateurCapacity)));
        return squad;
      }
      // Fixed record address is table base plus Index times stride; here ids are 16-bit values
      // stored directly.
      uint record = fixedAddresses.Runtime(memory, Settings.ClubRecordTableOffset) + (uint)club.Index * Settings.ClubRecordStride;
      List<ushort> fixedSquad = Ids(memory, record + Settings.ClubRecordSquadOffset,
        Count(memory, record + Settings.ClubRecordSquadCountOffset, 2, Settings.ClubSquadCapacity));
      squadCount = fixedSquad.Count;
      fixedSquad.AddRange(Ids(memory, record + Settings.ClubRecordAmateursOffset,
        Count(memory, record + Settings.ClubRecordAmateurCountOffset, 1, Settings.ClubAmateurCapacity)));
      return fixedSquad;
    }

    /// <summary>Jugendspieler eines Vereins: A-, B- und C-Jugend.</summary>
    internal static List<ushort> YouthIds(ProcessMemory memory, FixedAddresses fixedAddresses, Entry club) {
      List<ushort> result = new List<ushort>();
      if (fixedAddresses == null) return result;
      // Reads the club's whole youth record in one block; byte 1+group holds each group's count
      // and the ids start at YouthIdOffsets[group], two bytes each.
      byte[] team = memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, Settings.YouthTableOffset) + (uint)club.Index * Settings.YouthStride, (int)Settings.YouthStride);
      if (team == null) return result;
      uint[] offsets = Settings.YouthIdOffsets;
      int[] capacities = Settings.YouthCapacities;
      for (int group = 0; group < offsets.Length; group++) {
        // The count byte is limited to the group's capacity before ids are read.
        int count = Math.Min(team[1 + group], capacities[group]);
        for (int slot = 0; slot < count; slot++) {
          result.Add(BitConverter.ToUInt16(team, (int)offsets[group] + slot * 2));
        }
      }
      return result;
    }

    internal static readonly string[] YouthGroupNames = { "A-Jugend", "B-Jugend", "C-Jugend" };

    internal static int YouthGroup(int age) {
      // Group 0 is the oldest: age 17 or more gives 0, 15 or 16 gives 1, anything younger gives 2,
      // matching the order of YouthGroupNames.
      return age >= 17 ? 0 : age >= 15 ? 1 : 2;
    }

    internal enum YouthMove { Unchanged, Moved, GroupFull, NotFound }

    /// <summary>
    /// Setzt einen Jugendspieler in die Altersgruppe, in die ihn sein Alter bringt. Ohne Altersaenderung
    /// wird er nur in eine aeltere Gruppe gesetzt. Ist die Zielgruppe voll, bleibt alles, wie es ist.
    /// </summary>
    internal static YouthMove MoveYouthToAgeGroup(ProcessMemory memory, FixedAddresses fixedAddresses, Entry club,
                                                  ushort playerId, int age, bool ageChanged,
                                                  out int from, out int to) {
      // Both out values start at the target group so they are assigned on every return; from is
      // replaced once the player is found.
      from = to = YouthGroup(age);
      if (fixedAddresses == null) return YouthMove.NotFound;
      uint team = fixedAddresses.Runtime(memory, Settings.YouthTableOffset) + (uint)club.Index * Settings.YouthStride;
      byte[] buffer = memory.ReadBytesAtAddress(team, (int)Settings.YouthStride);
      if (buffer == null) return YouthMove.NotFound;
      uint[] offsets = Settings.YouthIdOffsets;
      int[] capacities = Settings.YouthCapacities;
      int slot = -1;
      // The search stops at the first match, so a later duplicate of the id is ignored.
      for (int group = 0; group < offsets.Length && slot < 0; group++) {
        int count = Math.Min(buffer[1 + group], capacities[group]);
        for (int index = 0; index < count && slot < 0; index++) {
          if (BitConverter.ToUInt16(buffer, (int)offsets[group] + index * 2) == playerId) {
            from = group;
            slot = index;
          }
        }
      }
      if (slot < 0) return YouthMove.NotFound;
      // A lower index is an older group, so without an age change a move with to > from (to a
      // younger group) is refused. Example: player in group 0, age 16, ageChanged false gives to 1
      // and returns Unchanged.
      if (from == to || (!ageChanged && to > from)) return YouthMove.Unchanged;
      // The full check uses the raw count byte of the target group.
      if (buffer[1 + to] >= capacities[to]) return YouthMove.GroupFull;
      int fromCount = Math.Min(buffer[1 + from], capacities[from]);
      // Removes the player by shifting later ids down one slot, clearing the freed last slot and
      // lowering the count: ids [a,b,c] with slot 0 become [b,c,0] with count 2. The id is then
      // appended after the target group's last entry.
      for (int index = slot; index < fromCount - 1; index++) {
        Array.Copy(buffer, (int)offsets[from] + (index + 1) * 2, buffer, (int)offsets[from] + index * 2, 2);
      }
      Array.Clear(buffer, (int)offsets[from] + (fromCount - 1) * 2, 2);
      buffer[1 + from] = (byte)(fromCount - 1);
      BitConverter.GetBytes(playerId).CopyTo(buffer, (int)offsets[to] + buffer[1 + to] * 2);
      buffer[1 + to] = (byte)(buffer[1 + to] + 1);
      // The whole record goes back in one write call, carrying both group changes together.
      memory.WriteBytesAtAddress(team, buffer);
      return YouthMove.Moved;
    }

    /// <summary>Arbeitskopien der Spieler (Id -> Adresse im Zwischenspeicher).</summary>
    internal static Dictionary<ushort, uint> PlayerWorkingCopies(ProcessMemory memory, FixedAddresses fixedAddresses) {
      // Reads all cache slots in one block; a slot whose first byte is 0 is treated as empty. When
      // an id occurs in several slots the first slot wins, and the stored address is where the id
      // itself was read.
      Dictionary<ushort, uint> copies = new Dictionary<ushort, uint>();
      if (fixedAddresses == null) return copies;
      uint table = fixedAddresses.Runtime(memory, Settings.PlayerCacheTableOffset);
      byte[] buffer = memory.ReadBytesAtAddress(table, Settings.PlayerCacheSlots * (int)Settings.PlayerCacheStride);
      if (buffer == null) return copies;
      for (int slot = 0; slot < Settings.PlayerCacheSlots; slot++) {
        int offset = slot * (int)Settings.PlayerCacheStride;
        if (buffer[offset] == 0) continue;
        ushort id = BitConverter.ToUInt16(buffer, offset + (int)Settings.PlayerCacheCopyOffset);
        if (!copies.ContainsKey(id)) copies.Add(id, table + (uint)offset + Settings.PlayerCacheCopyOffset);
      }
      return copies;
    }

    /// <summary>
    /// Rebuilds the full dictionary on each call; null means the id is not in the cache.
    /// </summary>
    internal static uint? PlayerWorkingCopy(ProcessMemory memory, FixedAddresses fixedAddresses, ushort playerId) {
      uint copy;
      return PlayerWorkingCopies(memory, fixedAddresses).TryGetValue(playerId, out copy) ? copy : (uint?)null;
    }

    /// <summary>
    /// Reads a signed 16-bit or a one-byte count, then limits it to 0..capacity; a failed read
    /// counts as 0.
    /// </summary>
    private static int Count(ProcessMemory memory, uint address, int size, int capacity) {
      byte[] bytes = memory.ReadBytesAtAddress(address, size);
      if (bytes == null) return 0;
      int count = size == 2 ? BitConverter.ToInt16(bytes, 0) : bytes[0];
      return Math.Max(0, Math.Min(count, capacity));
    }

    private static List<ushort> Ids(ProcessMemory memory, uint address, int count) {
      List<ushort> result = new List<ushort>();
      // A count of 0 skips the read; a failed read gives an empty list.
      byte[] bytes = count > 0 ? memory.ReadBytesAtAddress(address, count * 2) : null;
      if (bytes != null) for (int index = 0; index < count; index++) result.Add(BitConverter.ToUInt16(bytes, index * 2));
      return result;
    }

    private static List<ushort> PointedIds(ProcessMemory memory, uint address, int count) {
      List<ushort> result = new List<ushort>();
      byte[] pointers = count > 0 ? memory.ReadBytesAtAddress(address, count * 4) : null;
      if (pointers == null) return result;
      // Each pointer is followed with its own read, and ids whose read fails are skipped, so the
      // list can be shorter than count.
      for (int index = 0; index < count; index++) {
        byte[] idBytes = memory.ReadBytesAtAddress(BitConverter.ToUInt32(pointers, index * 4), 2);
        if (idBytes != null) result.Add(BitConverter.ToUInt16(idBytes, 0));
      }
      return result;
    }
  }
}
