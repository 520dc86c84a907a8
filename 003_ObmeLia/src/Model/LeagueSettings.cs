using System.Collections.Generic;
using System.Linq;

namespace ObmeLia.Model
{
    /// <summary>The main country, the bonus countries and the dismissal setting of the game.</summary>
    public class LeagueSettings : Entity
    {
        /// <summary>The countries with a league, in the order of the game's league range table.</summary>
        public static readonly PlayerEnums.Country[] LeagueCountries =
        {
            PlayerEnums.Country.Deutschland,
            PlayerEnums.Country.England,
            PlayerEnums.Country.Frankreich,
            PlayerEnums.Country.Italien,
            PlayerEnums.Country.Spanien
        };

        public Addresses Addresses { get; set; }

        public PlayerEnums.Country MainCountry { get; set; }

        public bool WithDismissals { get; set; }

        /// <summary>The active bonus countries first (in slot order), then the other league countries.</summary>
        public List<BonusCountry> BonusCountries { get; } = new List<BonusCountry>();

        public IEnumerable<PlayerEnums.Country> ActiveBonusCountries
        {
            get { return BonusCountries.Where(c => c.IsActive).Select(c => c.Country); }
        }
    }

    /// <summary>A league country besides the main one, switched on or off as a bonus country.</summary>
    public class BonusCountry
    {
        public BonusCountry(PlayerEnums.Country country, bool isActive, short leagueSystem, string blockedReason)
        {
            Country = country;
            IsActive = isActive;
            WasActive = isActive;
            LeagueSystem = leagueSystem;
            ToggleBlockedReason = blockedReason;
        }

        public PlayerEnums.Country Country { get; }

        public bool IsActive { get; set; }

        /// <summary>The state as read, so Save can tell what changed.</summary>
        public bool WasActive { get; }

        public short LeagueSystem { get; }

        /// <summary>Why the country cannot be switched over, or null.</summary>
        public string ToggleBlockedReason { get; }
    }
}
