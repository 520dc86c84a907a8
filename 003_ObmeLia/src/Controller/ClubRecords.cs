using System;
using System.Collections.Generic;
using System.Linq;
using ObmeLia.Model;
using AnstossTrainer.Shared;
using Country = ObmeLia.Model.PlayerEnums.Country;

namespace ObmeLia.Controller
{
    /// <summary>
    /// The club records, read from the game's own tables. Each country's league table
    /// tells where its section of the record table starts and how many clubs it holds.
    /// </summary>
    internal static class ClubRecords
    {
        /// <summary>
        ///  The countries whose sections hold clubs.
        /// </summary>
        internal static readonly Country[] Countries =
        {
            Country.Deutschland, Country.England, Country.Frankreich, Country.Italien, Country.Spanien
        };

        /// <summary>
        /// One part of a club's data: its offset in the working copy, its offset in the
        /// record, its length and the cache's presence flag for it.
        /// </summary>
        internal sealed class Segment
        {
            /// <summary>
            /// Working and Record offsets differ from some segments onward, so a working-copy
            /// offset can never stand in for a record offset without going through the segment.
            /// </summary>
            public uint Working { get; }
            public uint Record { get; }
            public int Length { get; }
            /// <summary>
            /// A Part of 0 means the segment is always read from the record, whatever the cache
            /// reports.
            /// </summary>
            public ushort Part { get; }
            internal Segment(uint working, uint record, int length, ushort part)
            {
                Working = working; Record = record; Length = length; Part = part;
            }
        }

        /// <summary>
        /// The parts of a club as they sit in the working copy, each with the segment in the
        /// record it mirrors and the cache's presence flag for it.
        /// </summary>
        internal static readonly Segment[] Segments =
        {
            new Segment(0, 0, 20, 0x0200),
            new Segment(130, 130, 4, 0x0100),
            new Segment(142, 148, 2, 0x0100),
            new Segment(154, 160, 2, 0x0100),
            new Segment(156, 162, 9, 0x0100),
            new Segment(230, 222, 2, 0x0000),
            new Segment(232, 224, 18, 0x0100),
            new Segment(258, 244, 1, 0x0000),
            new Segment(255, 245, 3, 0x0100),
            new Segment(270, 259, 1, 0x0100),
            new Segment(259, 248, 1, 0x0000),
            new Segment(324, 312, 16, 0x0100),
            new Segment(340, 420, 840, 0x0100),
            new Segment(2068, 1492, 4, 0x0100),
            new Segment(2076, 1260, 132, 0x0080),
            new Segment(2300, 328, 92, 0x0100),
            new Segment(2585, 1469, 1, 0x0000),
            new Segment(4212, 1788, 4, 0x0100),
            new Segment(5176, 1794, 4, 0x0100),
        };

        /// <summary>
        /// Every segment must end inside this length or copying into the image fails. The furthest
        /// segment ends at 5176 + 4 = 5180.
        /// </summary>
        internal const int WorkingCopyLength = 5344;

        /// <summary>
        /// The country's section: first club index and club count, or false when the
        /// record list is not loaded or the country has no clubs.
        /// </summary>
        private static bool CountryRange(ProcessMemory memory, FixedAddresses fixedAddresses,
                                         Country country, out short first, out short count)
        {
            // Both out values must be set before any early return, and zeros keep callers from
            // using a stale range.
            first = count = 0;
            if (fixedAddresses == null || !Countries.Contains(country)) return false;
            // The league-system table holds one byte per country, indexed by the country's value.
            byte[] leagueSystem = memory.ReadBytesAtAddress(fixedAddresses.Static(memory,
                Settings.LeagueSystemByCountryOffset) + (byte)country, 1);
            if (leagueSystem == null) return false;
            // The club-count and base tables hold one 16-bit entry per league system, so league
            // system 3 is read at offset 6.
            byte[] clubCount = memory.ReadBytesAtAddress(fixedAddresses.Static(memory,
                Settings.LeagueClubCountTableOffset) + leagueSystem[0] * 2u, 2);
            byte[] baseIndex = memory.ReadBytesAtAddress(fixedAddresses.Static(memory,
                Settings.LeagueBaseTableOffset) + leagueSystem[0] * 2u, 2);
            if (clubCount == null || baseIndex == null) return false;
            first = BitConverter.ToInt16(baseIndex, 0);
            count = BitConverter.ToInt16(clubCount, 0);
            return true;
        }

        /// <summary>
        /// The club's record, or null when its country is not loaded or the id is out
        /// of range.
        /// </summary>
        internal static uint? RecordAddress(ProcessMemory memory, FixedAddresses fixedAddresses,
                                            Country country, int clubId)
        {
            short first, count;
            // A club id equal to count already lies past the country's section.
            if (!CountryRange(memory, fixedAddresses, country, out first, out count) || clubId >= count) return null;
            // The record index counts from the start of the whole table, so first 40 and club 2
            // give record 42.
            return fixedAddresses.Runtime(memory, Settings.ClubRecordTableOffset) +
                   (uint)(first + clubId) * Settings.ClubRecordStride;
        }

        /// <summary>
        /// The field at the given offset in the club's data slot, or null when the club
        /// has no record or no data slot.
        /// </summary>
        internal static uint? DataField(ProcessMemory memory, FixedAddresses fixedAddresses,
                                        Country country, int clubId, uint working)
        {
            uint? record = RecordAddress(memory, fixedAddresses, country, clubId);
            byte[] slot = record.HasValue ?
                memory.ReadBytesAtAddress(record.Value + Settings.ClubRecordDataSlotOffset, 1) : null;
            // Data slots are numbered from 1, and 0 means the club has none. That is why the
            // address below uses slot - 1.
            if (slot == null || slot[0] == 0) return null;
            return fixedAddresses.Runtime(memory, Settings.ClubDataOffset) +
                   (slot[0] - 1u) * Settings.ClubDataStride + working;
        }

        /// <summary>
        /// The club's working copies, as the cache lists them.
        /// </summary>
        internal static List<uint> WorkingCopies(ProcessMemory memory, FixedAddresses fixedAddresses,
                                                 Country country, int clubId)
        {
            List<uint> copies = new List<uint>();
            if (fixedAddresses == null) return copies;
            uint slots = fixedAddresses.Runtime(memory, Settings.ClubCacheTableOffset);
            // Every cache slot is scanned, because one club can sit in several. Slots whose
            // pointer is 0 are left out.
            for (int i = 0; i < Settings.ClubCacheSlots; i++)
            {
                byte[] slot = memory.ReadBytesAtAddress(slots + (uint)i * Settings.ClubCacheStride,
                    (int)Settings.ClubCacheStride);
                // A first byte of 0 marks an unused slot. The club id is matched against a single
                // byte, so only ids up to 255 can match.
                if (slot == null || slot[0] == 0 || slot[1] != (byte)country || slot[2] != clubId) continue;
                uint pointer = BitConverter.ToUInt32(slot, (int)Settings.ClubCachePointerOffset);
                if (pointer != 0) copies.Add(pointer);
            }
            return copies;
        }

        /// <summary>
        /// Where a working-copy field lives in the record, through the segments - or none
        /// when the field lies outside them.
        /// </summary>
        internal static uint? RecordField(uint record, uint working, int length)
        {
            // The whole field must fit inside one segment, and a field crossing two segments gives
            // null. For example, working 350 of length 2 falls in the segment at 340 and maps to
            // record + 430.
            Segment segment = Segments.FirstOrDefault(s =>
                working >= s.Working && working + length <= s.Working + s.Length);
            return segment == null ? (uint?)null : record + segment.Record + (working - segment.Working);
        }

        /// <summary>
        /// The club's whole data block: each segment is read from the club's working copy
        /// where the cache marks that part present, otherwise from the record. Zeros where
        /// nothing could be read.
        /// </summary>
        internal static byte[] Image(ProcessMemory memory, FixedAddresses fixedAddresses,
                                     int index, Country country, int clubId)
        {
            byte[] image = new byte[WorkingCopyLength];
            if (fixedAddresses == null) return image;
            // Unlike RecordAddress, this takes a raw index into the whole record table rather than
            // a country-relative club id.
            uint record = fixedAddresses.Runtime(memory, Settings.ClubRecordTableOffset) +
                          (uint)index * Settings.ClubRecordStride;
            uint copy = 0;
            ushort parts = 0;
            uint slots = fixedAddresses.Runtime(memory, Settings.ClubCacheTableOffset);
            // The search ends at the first matching slot with a non-zero pointer, and that slot's
            // parts mask is the one used.
            for (int i = 0; i < Settings.ClubCacheSlots && copy == 0; i++)
            {
                byte[] slot = memory.ReadBytesAtAddress(slots + (uint)i * Settings.ClubCacheStride, (int)Settings.ClubCacheStride);
                if (slot == null || slot[0] == 0 || slot[1] != (byte)country || slot[2] != clubId) continue;
                copy = BitConverter.ToUInt32(slot, (int)Settings.ClubCachePointerOffset);
                parts = BitConverter.ToUInt16(slot, (int)Settings.ClubCachePartsOffset);
            }
            foreach (Segment segment in Segments)
            {
                // A segment comes from the working copy only when both the copy and the
                // cache say it lives there; otherwise it comes from the record.
                bool fromWorking = copy != 0 && segment.Part != 0 && (parts & segment.Part) == segment.Part;
                byte[] bytes = memory.ReadBytesAtAddress(fromWorking ? copy + segment.Working : record + segment.Record, segment.Length);
                // A segment that cannot be read keeps its zeros in the image.
                if (bytes != null) Array.Copy(bytes, 0, image, (int)segment.Working, segment.Length);
            }
            return image;
        }

        /// <summary>
        /// Whether the club is listed: the flag of the first working copy that can be
        /// read, else the record's mirror. Null without a record.
        /// </summary>
        internal static bool? IsListed(ProcessMemory memory, FixedAddresses fixedAddresses,
                                       Country country, int clubId)
        {
            uint? record = RecordAddress(memory, fixedAddresses, country, clubId);
            if (!record.HasValue) return null;
            // A readable working copy wins over the record's mirror, because the copy is checked
            // first.
            foreach (uint copy in WorkingCopies(memory, fixedAddresses, country, clubId))
            {
                byte[] listed = memory.ReadBytesAtAddress(copy + Settings.ClubListedOffset, 1);
                if (listed != null) return listed[0] != 0;
            }
            byte[] mirror = memory.ReadBytesAtAddress(record.Value + Settings.ClubRecordListedOffset, 1);
            return mirror == null ? (bool?)null : mirror[0] != 0;
        }

        /// <summary>A club's name and map position.</summary>
        internal sealed class Entry
        {
            public byte Id { get; set; }
            public string Name { get; set; }
            public short MapX { get; set; }
            public short MapY { get; set; }
        }

        /// <summary>
        /// The clubs of a country with their names and map coordinates, in id order -
        /// empty without a loaded record list and for a country without a section.
        /// The name sits in the record's first 19 bytes, zero-terminated.
        /// </summary>
        internal static List<Entry> CountryClubs(ProcessMemory memory, FixedAddresses fixedAddresses,
                                                 Country country)
        {
            List<Entry> clubs = new List<Entry>();
            short first, count;
            if (!CountryRange(memory, fixedAddresses, country, out first, out count)) return clubs;
            // Latin-1 maps each byte to exactly one character, so the 19 bytes give 19 characters
            // before the split.
            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
            uint table = fixedAddresses.Runtime(memory, Settings.ClubRecordTableOffset);
            // Ids stop at 255 because Entry.Id is a byte.
            for (int id = 0; id < count && id <= 255; id++)
            {
                uint record = table + (uint)(first + id) * Settings.ClubRecordStride;
                byte[] name = memory.ReadBytesAtAddress(record, 19);
                byte[] mapX = memory.ReadBytesAtAddress(record + Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.MapX), 2);
                byte[] mapY = memory.ReadBytesAtAddress(record + Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.MapY), 2);
                // Clubs that cannot be read are skipped, so ids may have gaps. Id keeps the club's
                // real id, not its place in the list.
                if (name == null || mapX == null || mapY == null) continue;
                clubs.Add(new Entry
                {
                    Id = (byte)id,
                    Name = encoding.GetString(name).Split('\0')[0],
                    MapX = BitConverter.ToInt16(mapX, 0),
                    MapY = BitConverter.ToInt16(mapY, 0)
                });
            }
            return clubs;
        }
    }
}
