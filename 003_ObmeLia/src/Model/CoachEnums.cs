using System.ComponentModel;

namespace ObmeLia.Model
{
    /// <summary>
    /// Enums of a trainer's fields. Where the game's numbers are not known from the code, the enum
    /// says so; its members must then match the values the game stores.
    /// </summary>
    public static class CoachEnums
    {
        /// <summary>Keys of AddressPresets.COACH.</summary>
        public enum AddressKey
        {
            FIRSTNAME,
            LAST_NAME,
            AGE,
            LEVEL,
            DIFFICULTY,
            WEALTH,
            GAMES,
            WINS,
            COUNTRY,
            CLUB,
            COUNTRY_NEXT_SEASON,
            CLUB_NEXT_SEASON,
            SALARY,
            POINT_BONUS,
            PER_TROPHY_ROUND,
            PER_TITLE,
            ACHIEVED_BONUS,
            SEASON_GOAL,
            CONTRACT_DURATION,
            EXTEND_OPTION,
            TRUST,
            TRUST_BONUS,
            RELEASE_CLAUSE,
            PERKS,
            STOCK_COUNTRY,
            STOCK_CLUB,
            STOCK_SHARES,
            STOCK_PRICE
        }

        /// <summary>
        /// The career length, as the index into Coach's career years {1, 2, 3, 4, 5, 10, 20, 50,
        /// 100}. That Career is the last one (100 seasons) is not known from the code; it must
        /// match the game's value for a career without a set end.
        /// </summary>
        public enum CareerMode : short
        {
            [Description("1 Saison")] Saison1,
            [Description("2 Saisons")] Saisons2,
            [Description("3 Saisons")] Saisons3,
            [Description("4 Saisons")] Saisons4,
            [Description("5 Saisons")] Saisons5,
            [Description("10 Saisons")] Saisons10,
            [Description("20 Saisons")] Saisons20,
            [Description("50 Saisons")] Saisons50,
            [Description("Karriere")] Career
        }

        /// <summary>The columns of a competency row, in table order (6 per level).</summary>
        public enum CompetencyKey
        {
            Verhandlung,
            Motivation,
            Training,
            [Description("Autorität")] Autoritaet,
            Fremdsprachen,
            Ausstrahlung
        }

        /// <summary>
        /// The 3-bit difficulty. Only Realistisch is named in the code; its number is not known
        /// from the code and must match the game's value. Other values show as numbers.
        /// </summary>
        public enum Difficulty : byte
        {
            Realistisch = 0
        }

        /// <summary>Bit positions of the vehicle perks in the perk word (even bits), -1 for none.</summary>
        public enum VehiclePerk
        {
            Keins = -1,
            [Description("Stufe 1")] Stufe1 = 0,
            [Description("Stufe 2")] Stufe2 = 2,
            [Description("Stufe 3")] Stufe3 = 4,
            [Description("Stufe 4")] Stufe4 = 6,
            [Description("Stufe 5")] Stufe5 = 8,
            [Description("Stufe 6")] Stufe6 = 10
        }

        /// <summary>Bit positions of the housing perks in the perk word (odd bits), -1 for none.</summary>
        public enum HousingPerk
        {
            Keine = -1,
            [Description("Stufe 1")] Stufe1 = 1,
            [Description("Stufe 2")] Stufe2 = 3,
            [Description("Stufe 3")] Stufe3 = 5,
            [Description("Stufe 4")] Stufe4 = 7,
            [Description("Stufe 5")] Stufe5 = 9,
            [Description("Stufe 6")] Stufe6 = 11
        }

        /// <summary>The manager's image. Its values are not known from the code; they show as numbers.</summary>
        public enum ManagerImage : ushort
        {
        }

        /// <summary>The season goal. Its values are not known from the code; they show as numbers.</summary>
        public enum SeasonGoal : ushort
        {
        }

        /// <summary>The result of a training course. Its values are not known from the code; they show as numbers.</summary>
        public enum TrainingResult
        {
        }
    }
}
