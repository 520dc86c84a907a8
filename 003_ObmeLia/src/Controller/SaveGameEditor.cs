/*
 * Gives access to a loaded save game: its main country, the clubs of each country's league system,
 * the active coaches and the player records. Each query reads the file directly through
 * SaveGameFile at offsets from Settings and wraps the data in view objects such as SaveGameClub,
 * SaveGameCoach and SaveGamePlayer. Nothing is cached, so results reflect the file at the time of
 * the call. One SaveGameCalendar, built from the same file, is passed to every player view.
 */
using System.Collections.Generic;
using System.Linq;
using ObmeLia.Model;
using static ObmeLia.Model.PlayerEnums;

namespace ObmeLia.Controller
{
    internal sealed class SaveGameEditor
    {
        /// <summary>
        /// Parallel tables indexed by a country's league system byte. Each base is the sum of the
        /// preceding counts (124 + 75 = 199), so system s owns club indices from base through base
        /// + count - 1, ending at 294.
        /// </summary>
        private static readonly short[] LeagueBases = { 0, 124, 199, 245, 269 };
        private static readonly short[] LeagueClubCounts = { 124, 75, 46, 24, 26 };

        /// <summary>
        /// Private; instances come from Open, which loads a path, or from For, which wraps a file
        /// that is already loaded.
        /// </summary>
        private SaveGameEditor(SaveGameFile file)
        {
            File = file;
            Calendar = new SaveGameCalendar(file);
        }

        public SaveGameFile File { get; }
        public SaveGameCalendar Calendar { get; }
        public static SaveGameEditor Open(string path) { return new SaveGameEditor(SaveGameFile.Load(path)); }
        public static SaveGameEditor For(SaveGameFile file) { return new SaveGameEditor(file); }
        /// <summary>
        /// The value is read as 16 bits, but only its low byte is taken as the country.
        /// </summary>
        public Country MainCountry { get { return (Country)(byte)File.ReadInt16(Settings.RamBegin + Settings.MainCountryOffset); } }
        public SaveGameOverview Overview { get { return new SaveGameOverview(this); } }

        public IEnumerable<Country> Countries
        {
            get
            {
                // Lists the main country first and the other league countries after it. The final
                // filter drops the main country if it is not one of the league countries.
                return new[] { MainCountry }
                    .Concat(LeagueSettings.LeagueCountries.Where(c => c != MainCountry))
                    .Where(c => LeagueSettings.LeagueCountries.Contains(c));
            }
        }

        public IList<SaveGameClub> Clubs(Country country)
        {
            List<SaveGameClub> clubs = new List<SaveGameClub>();
            byte system = File.ReadByte(Settings.RamBegin + Settings.LeagueSystemByCountryOffset + (byte)country);
            // An unknown league system yields an empty list rather than an index error.
            if (system >= LeagueBases.Length)
                return clubs;
            for (int i = 0; i < LeagueClubCounts[system]; i++)
            {
                SaveGameClub club = new SaveGameClub(this, LeagueBases[system] + i);
                // Slots with an empty name or belonging to another country are skipped, so the
                // list can be shorter than the system's club count.
                if (club.Name.Length > 0 && club.Country == country)
                    clubs.Add(club);
            }
            return clubs;
        }

        public IDictionary<byte, string> ClubNames(Country country)
        {
            Dictionary<byte, string> names = new Dictionary<byte, string>();
            foreach (SaveGameClub club in Clubs(country))
                names[club.Id] = club.Name;
            return names;
        }

        public string ClubName(Country country, byte id)
        {
            string name;
            // Builds the whole name table on every call and returns "-" for an unknown id.
            return ClubNames(country).TryGetValue(id, out name) ? name : "-";
        }

        public IList<SaveGameCoach> Coaches
        {
            get
            {
                int count = File.ReadInt16(Settings.RamBegin + Settings.ActiveTrainerCountOffset);
                // Clamps the stored count to 0 through Coach.MaxTrainers, so an out-of-range value
                // cannot produce a negative or oversized range.
                count = System.Math.Max(0, System.Math.Min(Coach.MaxTrainers, count));
                return Enumerable.Range(1, count)
                    .Select(place =>
                    {
                        // The order table holds one 16-bit entry per place, read at place * 2 for
                        // places from 1 upward. An entry outside 1 to MaxTrainers falls back to
                        // the place number itself.
                        int order = File.ReadInt16(Settings.RamBegin + Settings.MitspielerOrderTableOffset + (uint)(place * 2));
                        return new SaveGameCoach(this, order >= 1 && order <= Coach.MaxTrainers ? order : place);
                    })
                    .ToList();
            }
        }

        public SaveGamePlayer Player(ushort id)
        {
            // Ids at or beyond RecordCount are rejected before a record view is made.
            if (id >= SaveGamePlayer.RecordCount)
                throw new System.ArgumentOutOfRangeException("id");
            return new SaveGamePlayer(File, Calendar, id);
        }

        public IList<SaveGamePlayer> FindPlayers(string text, int limit)
        {
            List<SaveGamePlayer> result = new List<SaveGamePlayer>();
            text = (text ?? string.Empty).Trim();
            if (text.Length == 0)
                return result;

            // Scans from id 1 upward, skipping id 0, and stops once limit matches are found, so a
            // limit of zero or less returns nothing.
            for (ushort id = 1; id < SaveGamePlayer.RecordCount && result.Count < limit; id++)
            {
                SaveGamePlayer player = Player(id);
                // Only used records match, through a case-insensitive substring test on their text
                // form in the current culture.
                if (player.IsUsed && player.ToString().IndexOf(text, System.StringComparison.CurrentCultureIgnoreCase) >= 0)
                    result.Add(player);
            }
            return result;
        }
    }
}
