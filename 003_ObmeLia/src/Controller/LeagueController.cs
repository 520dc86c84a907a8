/*
 * Reads and writes the running game's league settings: the main country, the dismissals switch,
 * and up to four active bonus countries with their league systems. GetEntity builds the settings
 * once, in the constructor. Active bonus countries come from a count field and two parallel arrays
 * of two-byte slots. Every other country in LeagueCountries is added as inactive, with its league
 * system looked up in a per-country table. Each entry carries the reason its toggle would be
 * refused: coaches block a switch-off, and unreadable or empty league tables block a switch-on.
 * Save always writes the dismissals flag, and rewrites slots and count only when the resulting set
 * of active countries differs from the loaded one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObmeLia.Model;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    public class LeagueController : EntityController<LeagueSettings>
    {
        /// <summary>
        /// Bytes between consecutive slots in each slot array.
        /// </summary>
        const int SlotStride = 2;
        const int MaxBonusCountries = 4;

        /// <summary>
        /// The country value written into slots past the active count.
        /// </summary>
        static readonly byte[] EmptyCountrySlot = { 0xFF, 0xFF };

        LeagueSettings league;
        internal LeagueSettings League
        {
            get { return league; }
            set { league = value; }
        }

        public LeagueController(ProcessMemory memory, bool isGog, PlayerEnums.AddressType type) : base(memory)
        {
            // Kept for ReadTrainers, which passes it on when the coaches are read again in Save.
            this.isGog = isGog;
            settings = Settings.CountrySelectionAddress;
            UpdateBaseAddress(type);
            // Loads the settings at offset "0" immediately, so League is filled before any call to
            // Save.
            League = GetEntity("0", type);
        }

        internal override LeagueSettings GetEntity(string offset, PlayerEnums.AddressType type)
        {
            LeagueSettings entity = new LeagueSettings
            {
                Offset = offset,
                Addresses = AddressPresets.LEAGUE_SETTINGS
            };
            if (memory.mProc.MainModule != null)
            {
                // Reads only happen while the process still exposes its main module; otherwise the
                // entity keeps its defaults and an empty country list.
                entity.MainCountry = (PlayerEnums.Country)memory.ReadByte(
                    GetAddress(memory, entity, entity.Addresses[LeagueEnums.AddressKey.MAIN_COUNTRY]));
                entity.WithDismissals = memory.ReadByte(
                    GetAddress(memory, entity, entity.Addresses[LeagueEnums.AddressKey.WITH_DISMISSALS])) != 0;

                var trainers = ReadTrainers(type);

                short count = (short)memory.ReadUInt16(
                    GetAddress(memory, entity, entity.Addresses[LeagueEnums.AddressKey.BONUS_COUNTRY_COUNT]));
                // Clamps a stray count, so 7 becomes 4 and -1 becomes 0, and the slot loop never
                // reads past the fourth slot.
                count = (short)Math.Max(0, Math.Min(MaxBonusCountries, (int)count));

                for (int i = 0; i < count; i++)
                {
                    // The slot holds a short, and only its low byte is used as the country. Save
                    // writes it back as a short of that byte.
                    PlayerEnums.Country country = (PlayerEnums.Country)(byte)memory.ReadUInt16(
                        GetSlotAddress(entity, LeagueEnums.AddressKey.ADDITIONAL_COUNTRY, i));
                    short leagueSystem = (short)memory.ReadUInt16(
                        GetSlotAddress(entity, LeagueEnums.AddressKey.BONUS_LEAGUE_SYSTEM, i));
                    // Active entries get their switch-off reason against the coaches read here at
                    // load time.
                    entity.BonusCountries.Add(new BonusCountry(
                        country, true, leagueSystem, DeactivationBlockedReason(country, trainers)));
                }
                foreach (var country in LeagueSettings.LeagueCountries)
                {
                    // Skips the main country and any country already listed from the slots.
                    if (country == entity.MainCountry ||
                        entity.BonusCountries.Any(c => c.Country == country))
                        continue;
                    var leagueSystem = LookupLeagueSystem(memory, country);
                    // A country with no readable league system is stored with system -1. Its
                    // activation reason then blocks the switch-on, so -1 is never written to a
                    // slot.
                    entity.BonusCountries.Add(new BonusCountry(
                        country, false, leagueSystem ?? (short)-1, ActivationBlockedReason(memory, leagueSystem)));
                }
            }
            return entity;
        }

        /// <summary>Schreibt die Einstellungen zurück. Der Rückgabewert listet die Länder, deren Änderung
        /// abgelehnt wurde.</summary>
        public List<PlayerEnums.Country> Save()
        {
            var blocked = new List<PlayerEnums.Country>();
            memory.WriteBytes(
                GetAddress(memory, League, League.Addresses[LeagueEnums.AddressKey.WITH_DISMISSALS]),
                new byte[] { (byte)(League.WithDismissals ? 1 : 0) });

            // With no toggle changed, Save returns before re-reading coaches or touching slots;
            // only the dismissals flag has been written.
            if (League.BonusCountries.All(c => c.IsActive == c.WasActive))
                return blocked;

            var trainers = ReadTrainers(Type);
            var result = new List<BonusCountry>();
            foreach (var country in League.BonusCountries)
            {
                // A switch-off is checked again against freshly read coaches, since they may have
                // moved since loading. A switch-on uses the reason found at load time.
                string reason = country.IsActive == country.WasActive ? null
                    : (country.WasActive
                        ? DeactivationBlockedReason(country.Country, trainers)
                        : country.ToggleBlockedReason);
                if (reason != null)
                {
                    blocked.Add(country.Country);
                    Logger.Warn($"Bonus country {country.Country} not switched {(country.IsActive ? "on" : "off")}: {reason}");
                }
                // A refused change keeps the loaded state. For example, an active country switched
                // off while a coach still works there has a reason and WasActive true, so it stays
                // in the result.
                if (reason == null ? country.IsActive : country.WasActive)
                    result.Add(country);
            }
            int originalCount = League.BonusCountries.Count(c => c.WasActive);
            // The result is a subset of the loaded active countries only when every entry was
            // active. With an equal count it is then the same set, so nothing is rewritten.
            if (result.Count != originalCount || !result.All(c => c.WasActive))
            {
                Logger.Debug("Saving bonus countries: "
                    + string.Join(", ", result.Select(c => c.Country.ToString()).ToArray()));
                // A shrinking count is written before the slots are cleared, a growing one after they are filled.
                if (result.Count < originalCount)
                    WriteCount(result.Count);
                // All four slots are rewritten, in BonusCountries order. Slots past the new count
                // get 0xFFFF as country and 0 as league system.
                for (int i = 0; i < MaxBonusCountries; i++)
                {
                    BonusCountry country = i < result.Count ? result[i] : null;
                    memory.WriteBytes(GetSlotAddress(League, LeagueEnums.AddressKey.ADDITIONAL_COUNTRY, i),
                        country != null ? BitConverter.GetBytes((short)(byte)country.Country) : EmptyCountrySlot);
                    memory.WriteBytes(GetSlotAddress(League, LeagueEnums.AddressKey.BONUS_LEAGUE_SYSTEM, i),
                        BitConverter.GetBytes(country != null ? country.LeagueSystem : (short)0));
                }
                if (result.Count >= originalCount)
                    WriteCount(result.Count);
            }
            return blocked;
        }

        void WriteCount(int count)
        {
            memory.WriteBytes(
                GetAddress(memory, League, League.Addresses[LeagueEnums.AddressKey.BONUS_COUNTRY_COUNT]),
                BitConverter.GetBytes((short)count));
        }

        string GetSlotAddress(LeagueSettings league, LeagueEnums.AddressKey key, int slotIndex)
        {
            // Slot i lies 2·i bytes past the key's address. For example, slot 3 adds the hex
            // string "6".
            var address = Model.Tools.SumHex(new[] { league.Addresses[key], (slotIndex * SlotStride).ToString("X") });
            return GetAddress(memory, league, address);
        }

        List<Coach> ReadTrainers(PlayerEnums.AddressType type)
        {
            return CoachController.GetActiveTrainers(memory, isGog, type).Select(t => t.Value).ToList();
        }

        /// <summary>Why a bonus country cannot be switched off right now, or null: a coach still works at a club
        /// in that country or moves there for the next season.</summary>
        internal static string DeactivationBlockedReason(PlayerEnums.Country country, IEnumerable<Coach> trainers)
        {
            // The first coach that matches decides the message, and a coach's current country is
            // checked before the country of next season.
            foreach (var trainer in trainers)
            {
                string name = (trainer.Firstname + " " + trainer.Lastname).Trim();
                if (name.Length == 0)
                    name = "Ein Trainer";
                if (trainer.CurrentCountry == country)
                    return name + " trainiert dort einen Verein.";
                if (trainer.CountryNextSeason == country)
                    return name + " wechselt zur nächsten Saison dorthin.";
            }
            return null;
        }

        /// <summary>Why a country cannot be switched on, or null: the game build must be supported, the league
        /// system must be readable and the game must hold clubs in that league's top level.</summary>
        internal static string ActivationBlockedReason(ProcessMemory memory, short? leagueSystem)
        {
            // Without fixed addresses for this build, neither the league system nor the clubs can
            // be looked up.
            if (FixedAddresses.For(memory) == null)
                return "Zuschalten ist für diese Spielversion nicht möglich.";
            if (leagueSystem == null)
                return "Ligadaten nicht lesbar.";
            var hasClubs = HasClubsInTopLeague(memory, leagueSystem.Value);
            if (hasClubs == null)
                return "Ligadaten nicht lesbar.";
            if (hasClubs == false)
                return "Keine Vereine im Speicher – das Land wurde zu Spielbeginn nicht gewählt.";
            return null;
        }

        /// <summary>League system index by country index, one byte per country.</summary>
        internal static short? LookupLeagueSystem(ProcessMemory memory, PlayerEnums.Country country)
        {
            var code = FixedAddresses.For(memory);
            if (code == null)
                return null;
            // The table is indexed by the country's byte value.
            var data = memory.ReadBytesAtAddress(
                code.Static(memory, Settings.LeagueSystemByCountryOffset) + (byte)country, 1);
            return data == null ? (short?)null : (short)data[0];
        }

        /// <summary>Whether the league system's top league holds clubs; the range table gives the index of the
        /// system's first league.</summary>
        internal static bool? HasClubsInTopLeague(ProcessMemory memory, short leagueSystem)
        {
            var code = FixedAddresses.For(memory);
            if (code == null)
                return null;
            // Two bytes per league system, so system 3 reads at offset 6. The value is the index
            // of the system's first league, which is taken as its top league.
            var range = memory.ReadBytesAtAddress(
                code.Static(memory, Settings.LeagueRangeTableOffset) + (uint)(leagueSystem * 2), 2);
            if (range == null)
                return null;
            // The top league's data starts at the league table plus that index times the league
            // stride.
            var topLeague = code.Runtime(memory, Settings.LeagueTableOffset)
                + (uint)BitConverter.ToInt16(range, 0) * Settings.LeagueStride;
            var clubCount = memory.ReadBytesAtAddress(topLeague, 2);
            // Clubs count as present when the first short of the top league's table, its club
            // count, is positive.
            return clubCount == null ? (bool?)null : BitConverter.ToInt16(clubCount, 0) > 0;
        }
    }
}
