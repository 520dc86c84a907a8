/*
 * Groups one enum inside a static class; each of its five members names one league setting that an
 * address entry belongs to.
 */
namespace ObmeLia.Model
{
    public static class LeagueEnums
    {
        /// <summary>Keys of AddressPresets.LEAGUE_SETTINGS.</summary>
        public enum AddressKey
        {
            MAIN_COUNTRY,
            WITH_DISMISSALS,
            BONUS_COUNTRY_COUNT,
            ADDITIONAL_COUNTRY,
            BONUS_LEAGUE_SYSTEM
        }
    }
}
