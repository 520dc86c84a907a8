using System;
using System.Collections.Generic;
using System.Text;

using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Reads European places per country and swaps teams in the cup data. Team numbers are indices
    /// within a country's block, and each is kept in a byte or a short.
    /// </summary>
    internal static class EuropeanCupEntries
    {
        internal sealed class Team
        {
            /// <summary>
            /// The position within the country's block of European clubs, not an absolute record
            /// number.
            /// </summary>
            public short Index { get; set; }

            public string Name { get; set; } = "";

            public override string ToString()
            {
                return Name;
            }
        }

        internal enum Title { Champion, CupWinner }

        static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        //--------------------------------------------
        // Every country's clubs with a European place, per country.
        internal static Dictionary<Model.PlayerEnums.Country, List<Team>> Countries(ProcessMemory memory, FixedAddresses fixedAddresses, uint? clubRecords = null)
        {
            Dictionary<Model.PlayerEnums.Country, List<Team>> entries = new Dictionary<Model.PlayerEnums.Country, List<Team>>();
            if (fixedAddresses == null)
                return entries;
            // One byte per country value, for every value of the Country enum but Vacant.
            int count = Enum.GetValues(typeof(Model.PlayerEnums.Country)).Length - 1;
            byte[] counts = memory.ReadBytesAtAddress(fixedAddresses.Static(memory, Settings.EuropeanClubCountOffset), count);
            byte[] first = memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, Settings.EuropeanFirstClubOffset), count);
            if (counts == null || first == null)
                return entries;
            // The club records are taken from the given address, else from the runtime table.
            uint clubBase = clubRecords ?? fixedAddresses.Runtime(memory, Settings.EuropeanClubBaseOffset);
            for (int country = 0; country < count; country++)
            {
                // A first index of 0 is treated like having no European places.
                if (counts[country] == 0 || first[country] == 0)
                    continue;
                List<Team> clubs = new List<Team>();
                for (short index = 0; index < counts[country]; index++)
                {
                    // With first 10 and index 2, the record is the 12th after the base: base + 12
                    // * stride.
                    uint record = clubBase + (uint)(first[country] + index) * Settings.EuropeanClubStride;
                    // Names are 32 bytes of Latin-1, cut at the first NUL.
                    byte[] name = memory.ReadBytesAtAddress(record, 32);
                    byte[] owner = memory.ReadBytesAtAddress(record + Settings.EuropeanClubCountryOffset, 1);
                    // A record owned by another country is dropped, and its index is left unused.
                    if (name != null && owner != null && owner[0] == country)
                        clubs.Add(new Team() { Index = index, Name = Latin1.GetString(name).Split('\0')[0] });
                }
                // Countries without a matching club are left out of the result.
                if (clubs.Count > 0)
                    entries[(Model.PlayerEnums.Country)(byte)country] = clubs;
            }
            return entries;
        }

        // The last year's holder of a country's title in the running game, or null when it is undefined.
        static uint TitleOffset(Title title)
        {
            return title == Title.Champion ? Settings.CupChampionOffset : Settings.CupWinnerOffset;
        }

        internal static short? Holder(ProcessMemory memory, FixedAddresses fixedAddresses, Model.PlayerEnums.Country country, Title title)
        {
            // A title row holds one byte per country, at the country's numeric value.
            byte[] value = fixedAddresses == null ? null : memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, TitleOffset(title)) + (byte)country, 1);
            byte? holder = value == null ? (byte?)null : value[0];
            return holder.HasValue ? (short?)holder.Value : null;
        }

        // Entries may only be swapped before the cup draw.
        internal static bool CanSwap(ProcessMemory memory, FixedAddresses fixedAddresses)
        {
            // An Unknown phase also forbids swapping.
            return LeagueTables.Phase(memory, fixedAddresses) == LeagueTables.SeasonPhase.BeforeCupDraw;
        }

        //--------------------------------------------
        // Moves a country's title, and with it all of the holder's entries, from the current holder to another team.
        internal static int Assign(ProcessMemory memory, FixedAddresses fixedAddresses,
            Model.PlayerEnums.Country country, Title title, short team)
        {
            // -1 means swapping is not allowed or the holder is unreadable. 0 means the team
            // already holds the title. Otherwise the result is the number of changed entries.
            if (!CanSwap(memory, fixedAddresses))
                return -1;
            short? holder = Holder(memory, fixedAddresses, country, title);
            if (!holder.HasValue)
                return -1;
            if (holder.Value == team)
                return 0;
            // The swap works both ways, so the former holder takes over the team's former entries.
            int changed = Swap(memory, fixedAddresses, country, holder.Value, team);
            Logger.Info($"Europapokal: {title} von {country} von Team {holder.Value} an Team {team} ({changed} Einträge getauscht).");
            return changed;
        }

        // Swaps every entry referring to either of two clubs of a country - the cup pots, the pairings,
        // the titles and the further teams.
        internal static int Swap(ProcessMemory memory, FixedAddresses fixedAddresses, Model.PlayerEnums.Country country, short a, short b)
        {
            int changed = 0;
            // Key is the list's offset, value its entry count. Entries are 4 bytes: country at 0,
            // team short at 2.
            foreach (KeyValuePair<uint, int> list in Settings.CupPotLists)
                changed += SwapEntries(memory, fixedAddresses.Runtime(memory, list.Key), list.Value, 4, new int[] { 0 }, country, a, b);
            // A pairing holds two sides, at 0 and 4, and each side has a country byte followed by
            // a team short.
            changed += SwapEntries(memory, fixedAddresses.Runtime(memory, Settings.UiCupPairingsOffset),
                Settings.UiCupPairings, (int)Settings.CupPairingStride, new int[] { 0, 4 }, country, a, b);
            foreach (uint offset in new[] { Settings.CupChampionOffset, Settings.CupWinnerOffset, Settings.CupRunnerUpOffset })
                changed += SwapBytes(memory, fixedAddresses.Runtime(memory, offset) + (byte)country, 1, a, b);
            // The further teams of a country: its European place count less three, at most four.
            byte[] count = memory.ReadBytesAtAddress(fixedAddresses.Static(memory, Settings.EuropeanClubCountOffset) + (byte)country, 1);
            // Six places give 3 further teams, nine give 4, and two give 0.
            int further = count == null ? 0 : Math.Min(4, Math.Max(0, count[0] - 3));
            // Each country has four further-team bytes.
            changed += SwapBytes(memory, fixedAddresses.Runtime(memory, Settings.CupFurtherTeamsOffset) + (byte)country * 4u, further, a, b);
            return changed;
        }

        // Exchanges the two teams in a table's entries whereever they occur - and only theirs.
        static int SwapEntries(ProcessMemory memory, uint address, int count, int stride, int[] places, Model.PlayerEnums.Country country, short a, short b)
        {
            byte[] list = memory.ReadBytesAtAddress(address, count * stride);
            if (list == null)
                return 0;
            int changed = 0;
            for (int entry = 0; entry < count; entry++)
                foreach (int place in places)
                {
                    int slot = entry * stride + place;
                    // Only entries of the given country are touched, because team numbers repeat
                    // across countries.
                    if (list[slot] != (byte)country)
                        continue;
                    short value = BitConverter.ToInt16(list, slot + 2);
                    short replacement = value == a ? b : value == b ? a : value;
                    if (replacement != value)
                    {
                        Array.Copy(BitConverter.GetBytes(replacement), 0, list, slot + 2, 2);
                        changed++;
                    }
                }
            // The list is written back only when something changed.
            if (changed > 0)
                memory.WriteBytesAtAddress(address, list);
            return changed;
        }

        // As above, for the byte lists of the further teams and the title rows of a country.
        static int SwapBytes(ProcessMemory memory, uint address, int count, short a, short b)
        {
            byte[] list = count > 0 ? memory.ReadBytesAtAddress(address, count) : null;
            if (list == null)
                return 0;
            int changed = 0;
            for (int i = 0; i < count; i++)
            {
                // These are byte entries, so a team above 255 never matches.
                byte replacement = list[i] == a ? (byte)b : list[i] == b ? (byte)a : list[i];
                if (replacement != list[i])
                {
                    list[i] = replacement;
                    changed++;
                }
            }
            if (changed > 0)
                memory.WriteBytesAtAddress(address, list);
            return changed;
        }
    }
}
