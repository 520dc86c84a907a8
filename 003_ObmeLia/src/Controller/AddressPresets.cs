using System;
using System.Collections.Generic;
using ObmeLia.Model;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Field addresses of the older string scheme: hex text relative to the base an
    /// EntityController reads from its settings address, i.e. the own club's working copy.
    /// </summary>
    internal static class AddressPresets
    {
        /// <summary>
        /// The module offset of the own club's working copy, the base of every preset: the squad
        /// list Settings.PlayerAddress names, less the squad offset (0x423690 - 0x990 = 0x422D00).
        /// </summary>
        internal static readonly uint WorkingCopyOffset = Convert.ToUInt32(Settings.PlayerAddress[0], 16) - Settings.ClubSquadOffset;

        /// <summary>
        /// Not known from the code: the dismissal switch (a byte) and the bonus league systems (4
        /// shorts). They must match the game's globals beside the bonus countries at
        /// Settings.BonusCountryCountOffset (4351550) to the list end (4351564).
        /// </summary>
        private const uint WithDismissalsOffset = 4351548u;
        private const uint BonusLeagueSystemOffset = 4351564u;

        internal static readonly Addresses LEAGUE_SETTINGS = Addresses.Create(
            Preset(LeagueEnums.AddressKey.MAIN_COUNTRY, Settings.MainCountryOffset - WorkingCopyOffset),
            Preset(LeagueEnums.AddressKey.WITH_DISMISSALS, WithDismissalsOffset - WorkingCopyOffset),
            Preset(LeagueEnums.AddressKey.BONUS_COUNTRY_COUNT, Settings.BonusCountryCountOffset - WorkingCopyOffset),
            Preset(LeagueEnums.AddressKey.ADDITIONAL_COUNTRY, Settings.BonusCountryListOffset - WorkingCopyOffset),
            Preset(LeagueEnums.AddressKey.BONUS_LEAGUE_SYSTEM, BonusLeagueSystemOffset - WorkingCopyOffset));

        /// <summary>
        /// The first trainer's slot relative to the working copy (0x34B00, SaveGameCoach's
        /// PresetBase). Trainer k's fields lie (k - 1) × CoachSlotStride further on.
        /// </summary>
        internal static readonly uint CoachPresetBase = Settings.CoachSlotTableOffset + Settings.CoachSlotStride - WorkingCopyOffset;

        /// <summary>
        /// Not known from the code: where each field lies in a trainer's slot. The texts follow
        /// the lengths SaveGameCoach reads (10 and 16 bytes), the widths follow its reads, and the
        /// six stock slots are 16 bytes apart. They must match the game's trainer slot (and
        /// record) layout; none reaches the known fields at 170 and 180.
        /// </summary>
        internal static readonly Addresses COACH = Addresses.Create(
            Preset(CoachEnums.AddressKey.FIRSTNAME, CoachPresetBase + 0x00),
            Preset(CoachEnums.AddressKey.LAST_NAME, CoachPresetBase + 0x0A),
            Preset(CoachEnums.AddressKey.AGE, CoachPresetBase + 0x1A),
            Preset(CoachEnums.AddressKey.LEVEL, CoachPresetBase + 0x1B),
            Preset(CoachEnums.AddressKey.DIFFICULTY, CoachPresetBase + 0x1C),
            Preset(CoachEnums.AddressKey.COUNTRY, CoachPresetBase + 0x1D),
            Preset(CoachEnums.AddressKey.CLUB, CoachPresetBase + 0x1E),
            Preset(CoachEnums.AddressKey.COUNTRY_NEXT_SEASON, CoachPresetBase + 0x1F),
            Preset(CoachEnums.AddressKey.CLUB_NEXT_SEASON, CoachPresetBase + 0x20),
            Preset(CoachEnums.AddressKey.RELEASE_CLAUSE, CoachPresetBase + 0x21),
            Preset(CoachEnums.AddressKey.GAMES, CoachPresetBase + 0x22),
            Preset(CoachEnums.AddressKey.WINS, CoachPresetBase + 0x24),
            Preset(CoachEnums.AddressKey.SEASON_GOAL, CoachPresetBase + 0x26),
            Preset(CoachEnums.AddressKey.CONTRACT_DURATION, CoachPresetBase + 0x28),
            Preset(CoachEnums.AddressKey.EXTEND_OPTION, CoachPresetBase + 0x2A),
            Preset(CoachEnums.AddressKey.TRUST, CoachPresetBase + 0x2C),
            Preset(CoachEnums.AddressKey.PERKS, CoachPresetBase + 0x2E),
            Preset(CoachEnums.AddressKey.WEALTH, CoachPresetBase + 0x30),
            Preset(CoachEnums.AddressKey.SALARY, CoachPresetBase + 0x34),
            Preset(CoachEnums.AddressKey.POINT_BONUS, CoachPresetBase + 0x38),
            Preset(CoachEnums.AddressKey.PER_TROPHY_ROUND, CoachPresetBase + 0x3C),
            Preset(CoachEnums.AddressKey.PER_TITLE, CoachPresetBase + 0x40),
            Preset(CoachEnums.AddressKey.ACHIEVED_BONUS, CoachPresetBase + 0x44),
            Preset(CoachEnums.AddressKey.TRUST_BONUS, CoachPresetBase + 0x48),
            Preset(CoachEnums.AddressKey.STOCK_COUNTRY, CoachPresetBase + 0x100),
            Preset(CoachEnums.AddressKey.STOCK_CLUB, CoachPresetBase + 0x101),
            Preset(CoachEnums.AddressKey.STOCK_PRICE, CoachPresetBase + 0x102),
            Preset(CoachEnums.AddressKey.STOCK_SHARES, CoachPresetBase + 0x104));

        private static KeyValuePair<Enum, string> Preset(Enum key, uint offset)
        {
            return new KeyValuePair<Enum, string>(key, offset.ToString("X"));
        }
    }
}
