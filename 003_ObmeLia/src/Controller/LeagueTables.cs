/*
 * Reads and writes the league data of the running game through ProcessMemory. Phase turns a
 * two-byte half-week counter into a season phase that callers check before changing anything.
 * ReadAll takes each league country's index range from a static table, reads every table in it
 * with Read, then names it, sets its mode with ModeOf from the main and bonus countries of
 * Countries, and adds club names from ClubRecords and licences from ReadLicence. WriteOrder
 * rewrites the result grid of simulated tables only. Licences are read from a working copy before
 * the record, and written to the record first and then to every working copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AnstossTrainer.Shared;

using ObmeLia.Model;
using static ObmeLia.Model.PlayerEnums;

namespace ObmeLia.Controller
{
    internal static class LeagueTables
    {
        //=========================================
        // The season phase.

        internal enum SeasonPhase { Unknown, BeforeCupDraw, Running, SeasonOver }

        /// <summary>
        /// Returns Unknown when no fixed addresses are known or the two bytes cannot be read;
        /// otherwise the half-week is classified by PhaseOf.
        /// </summary>
        internal static SeasonPhase Phase(ProcessMemory memory, FixedAddresses fixedAddresses)
        {
            byte[] value = fixedAddresses == null ? null
                                                  : memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, Settings.HalfWeekOffset), 2);
            return value != null ? PhaseOf(BitConverter.ToInt16(value, 0)) : SeasonPhase.Unknown;
        }

        /// <summary>
        /// A half-week equal to HalfWeekCupDraw already counts as Running, and one equal to
        /// HalfWeekSeasonEnd as SeasonOver; the checks run in this order, so the earlier bound
        /// wins.
        /// </summary>
        internal static SeasonPhase PhaseOf(short halfWeek)
        {
            if (halfWeek < 0)
                return SeasonPhase.Unknown;
            if (halfWeek < Settings.HalfWeekCupDraw)
                return SeasonPhase.BeforeCupDraw;
            if (halfWeek >= Settings.HalfWeekSeasonEnd)
                return SeasonPhase.SeasonOver;
            return SeasonPhase.Running;
        }

        // A word at a runtime offset, or null when it cannot be read.
        static short? RuntimeShort(ProcessMemory memory, FixedAddresses fixedAddresses, uint offset)
        {
            // fixedAddresses must not be null here, since Runtime is called on it directly.
            byte[] value = memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, offset), 2);
            return value != null ? (short?)BitConverter.ToInt16(value, 0) : null;
        }

        // The names of the leagues per country, from the top level down.
        static readonly string[][] Names = { new string[]
        {
            "Bundesliga", "2. Liga", "Regionalliga Nord", "Regionalliga Nordost", "Regionalliga Süd", "Regionalliga West/Südwest"
        }, new string[]
        {
            "Premier League", "Division One", "Division Two"
        }, new string[]
        {
            "Division 1", "Division 2"
        }, new string[]
        {
            "Serie A"
        }, new string[]
        {
            "Primera Division"
        } };

        // The main country and up to four bonus countries.
        internal static Country Countries(ProcessMemory memory, FixedAddresses fixedAddresses, out List<Country> bonus)
        {
            // The word is cut to its low byte; an unreadable value falls back to 0 cast to
            // Country.
            Country main = (Country)(byte)RuntimeShort(memory, fixedAddresses, Settings.MainCountryOffset).GetValueOrDefault();
            // The bonus count is clamped to 0..4, so a negative or oversized word cannot size the
            // read below; an unreadable count gives 0 and an empty list.
            int count = Math.Max(0, Math.Min(4, (int)RuntimeShort(memory, fixedAddresses, Settings.BonusCountryCountOffset).GetValueOrDefault()));
            byte[] list = count > 0 ? memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, Settings.BonusCountryListOffset), count * 2) : null;
            bonus = new List<Country>();
            // Each bonus entry is a two-byte word whose low byte is the country; if the list
            // cannot be read, bonus stays empty.
            for (int i = 0; list != null && i < count; i++)
                bonus.Add((Country)(byte)BitConverter.ToInt16(list, i * 2));
            return main;
        }

        // The mode of a league table from its country, its level and the countries played for real.
        internal static LeagueMode ModeOf(Country country, int level, Country main, ICollection<Country> bonus)
        {
            // The main country is Played at every level; a bonus country is Played at level 0 and
            // Simulated below; any other country gets NoResults at level 0 and SimulatedInactive
            // below.
            if (country == main)
                return LeagueMode.Played;
            bool played = bonus.Contains(country);
            return level > 0 ? played ? LeagueMode.Simulated : LeagueMode.SimulatedInactive
                             : played ? LeagueMode.Played : LeagueMode.NoResults;
        }

        // All of the league tables of the league countries.
        internal static List<LeagueTable> ReadAll(ProcessMemory memory, FixedAddresses fixedAddresses)
        {
            List<LeagueTable> tables = new List<LeagueTable>();
            if (fixedAddresses == null)
                return tables;
            Country main = Countries(memory, fixedAddresses, out List<Country> bonus);
            Dictionary<Country, List<ClubRecords.Entry>> clubs = new Dictionary<Country, List<ClubRecords.Entry>>();
            for (int i = 0; i < LeagueSettings.LeagueCountries.Length; i++)
            {
                Country country = LeagueSettings.LeagueCountries[i];
                // The index range of a country's leagues - the tables are listed country by country.
                byte[] range = memory.ReadBytesAtAddress(fixedAddresses.Static(memory, Settings.LeagueRangeTableOffset) + (uint)(i * 2), 4);
                if (range == null)
                    continue;
                // The four bytes read at i * 2 overlap the next entry, so one country's end index
                // is the next one's start: words 0, 3, 5 give country 0 the tables 0 to 2 and
                // country 1 the tables 3 and 4.
                int first = BitConverter.ToInt16(range, 0);
                int last = BitConverter.ToInt16(range, 2);
                // The end index is exclusive and the loop also stops at LeagueCount, so a bad
                // range cannot read past the table array.
                for (int index = first; index < last && index < Settings.LeagueCount; index++)
                {
                    LeagueTable table = Read(memory, fixedAddresses, index);
                    // Tables that cannot be read, or whose stored country differs from the country
                    // this range belongs to, are skipped.
                    if (table == null || table.Country != country)
                        continue;
                    // Level 0 is the top league. The name is looked up by the country's position i
                    // in LeagueCountries; without one the name is the country description and
                    // level + 1, so a country's fourth table without a listed name ends in " 4".
                    table.Level = index - first;
                    table.Name = i < Names.Length && table.Level < Names[i].Length
                        ? Names[i][table.Level] : $"{Model.PlayerEnums.GetDescription(country)} {table.Level + 1}";
                    table.Mode = ModeOf(country, table.Level, main, bonus);
                    // The clubs of a country are read once and shared by all of its leagues.
                    if (!clubs.TryGetValue(country, out List<ClubRecords.Entry> entries))
                        clubs[country] = entries = ClubRecords.CountryClubs(memory, fixedAddresses, country);
                    // Club ids without a matching entry get the placeholder "Verein {id}".
                    table.ClubNames = table.ClubIds.Select(id => entries.FirstOrDefault(e => e.Id == id)?.Name
                        ?? $"Verein {id}").ToArray();
                    // An unreadable licence is shown as 0.
                    table.Licences = table.ClubIds.Select(id => ReadLicence(memory, fixedAddresses, country, id) ?? (byte)0).ToArray();
                    tables.Add(table);
                }
            }
            return tables;
        }

        //-----------------------------------------
        internal static LeagueTable Read(ProcessMemory memory, FixedAddresses fixedAddresses, int index)
        {
            // The header covers the fixed fields and room for LeagueMaxClubs two-byte ids; the
            // grid is a fixed 1152-byte block. Both must be readable, or the table is null.
            uint address = LeagueAddress(memory, fixedAddresses, index);
            byte[] header = memory.ReadBytesAtAddress(address, (int)(Settings.LeagueClubIdsOffset + Settings.LeagueMaxClubs * 2));
            byte[] grid = memory.ReadBytesAtAddress(address + Settings.LeagueGridOffset, 1152);
            if (header == null || grid == null)
                return null;

            // The first word of the header is the club count.
            int clubCount = BitConverter.ToInt16(header, 0);
            // An uninitialised table can hold any count whatsoever.
            if (clubCount < 0 || clubCount > Settings.LeagueMaxClubs)
                return null;
            // Country is the low byte of the word at LeagueCountryOffset.
            return new LeagueTable()
            {
                Index = index,
                Country = (Country)(byte)BitConverter.ToInt16(header, (int)Settings.LeagueCountryOffset),
                Matchdays = BitConverter.ToInt16(header, (int)Settings.LeagueMatchdaysOffset),
                Played = BitConverter.ToInt16(header, (int)Settings.LeaguePlayedOffset),
                // The clubs are read in the order they are stored, without sorting them.
                ClubIds = Enumerable.Range(0, clubCount).Select(i => BitConverter.ToInt16(header, (int)Settings.LeagueClubIdsOffset + i * 2)).ToArray(),
                Grid = grid
            };
        }

        static uint LeagueAddress(ProcessMemory memory, FixedAddresses fixedAddresses, int index)
        {
            // Table n sits at the runtime base plus n times LeagueStride; Read and WriteOrder both
            // use this address.
            return fixedAddresses.Runtime(memory, Settings.LeagueTableOffset) + (uint)index * Settings.LeagueStride;
        }

        //-----------------------------------------
        // The results of a simulated table are written anew from its final order.
        internal static bool WriteOrder(ProcessMemory memory, FixedAddresses fixedAddresses, LeagueTable table, IList<int> order)
        {
            // Played, inactive and no-result tables return false without touching memory.
            if (fixedAddresses == null || table.Mode != LeagueMode.Simulated)
                return false;
            // SetResults runs before the write, because the grid written next is table.Grid as it
            // stands after the new order is applied.
            table.SetResults(order);
            memory.WriteBytesAtAddress(LeagueAddress(memory, fixedAddresses, table.Index) + Settings.LeagueGridOffset, table.Grid);
            Logger.Info("Ligatabelle " + table.Name + ": Ergebnisse für die Reihenfolge " + string.Join(",", order.Select(n => n.ToString()).ToArray()) + " geschrieben.");
            return true;
        }

        //----------------------------------------
        // The licence of a club - from its first readable working copy, else from its record.
        internal static byte? ReadLicence(ProcessMemory memory, FixedAddresses fixedAddresses, Country country, int clubId)
        {
            // Working copies are tried in the order ClubRecords yields them; the first readable
            // one wins.
            foreach (uint working in ClubRecords.WorkingCopies(memory, fixedAddresses, country, clubId))
            {
                byte[] value = memory.ReadBytesAtAddress(working + Settings.ClubLicenceOffset, 1);
                if (value != null)
                    return value[0];
            }
            uint? record = ClubRecords.RecordAddress(memory, fixedAddresses, country, clubId);
            byte[] stored = record.HasValue ? memory.ReadBytesAtAddress(ClubRecords.RecordField(record.Value, Settings.ClubLicenceOffset, 1).Value, 1) : null;
            // Null when the club has no record address or its licence byte cannot be read.
            return stored != null ? (byte?)stored[0] : null;
        }

        internal static bool WriteLicence(ProcessMemory memory, FixedAddresses fixedAddresses, Country country, int clubId, byte licence)
        {
            uint? record = ClubRecords.RecordAddress(memory, fixedAddresses, country, clubId);
            // Without a record address nothing at all is written, not even to the working copies.
            if (!record.HasValue)
                return false;
            memory.WriteBytesAtAddress(ClubRecords.RecordField(record.Value, Settings.ClubLicenceOffset, 1).Value, new byte[] { licence });
            // The working copies would otherwise keep the old licence.
            foreach (uint working in ClubRecords.WorkingCopies(memory, fixedAddresses, country, clubId))
                memory.WriteBytesAtAddress(working + Settings.ClubLicenceOffset, new byte[] { licence });
            return true;
        }
    }
}
