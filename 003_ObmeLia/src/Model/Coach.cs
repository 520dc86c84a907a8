/*
 * Holds one coach's editable state for data binding: names, level, difficulty, career span,
 * contract, money, standings, national-team post, and per-instance collections of competency
 * levels, stocks, friendlies and championship tips. Most setters store a field and raise
 * PropertyChanged for it. Many also raise it for derived properties that read the field, so
 * bindings to values such as WinPercentage, BoardTrust or CanNegotiateOffers refresh. Several
 * values are packed: difficulty with a lock bit into one byte, vehicle and housing perks into
 * interleaved bits of one word, and release-clause state into two bits. Setters of derived
 * properties write back through the stored property, so its notifications fire as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObmeLia.Model
{
    public class Coach : Entity
    {
        /// <summary>
        /// Plain flag with no change notification; it starts true for a new instance.
        /// </summary>
        private bool initilisation = true;

        public bool Initilisation
        {
            get { return initilisation; }
            set { initilisation = value; }
        }

        private string firstname = String.Empty;

        public string Firstname
        {
            get { return firstname; }
            set
            {
                // Stores and notifies only when Tools.LimitedStringDiffers(value, firstname, 9)
                // returns true. A value over 9 characters then keeps its first 9, so a
                // 12-character name is cut to 9; null and shorter strings are stored as given.
                if (Tools.LimitedStringDiffers(value, firstname, 9))
                {
                    firstname = value != null && value.Length > 9 ? value.Substring(0, 9) : value;
                    OnPropertyChanged("Firstname");
                }
            }
        }

        private string lastname = String.Empty;

        public string Lastname
        {
            get { return lastname; }
            set
            {
                // Same rule as Firstname with a limit of 15: a 20-character value is stored as its
                // first 15 characters, and null is stored as given.
                if (Tools.LimitedStringDiffers(value, lastname, 15))
                {
                    lastname = value != null && value.Length > 15 ? value.Substring(0, 15) : value;
                    OnPropertyChanged("Lastname");
                }
            }
        }

        private byte age;

        public byte Age
        {
            get { return age; }
            set
            {
                age = value;
                OnPropertyChanged("Age");
            }
        }

        private byte level;

        public byte Level
        {
            get { return level; }
            set
            {
                level = value;
                OnPropertyChanged("Level");
            }
        }

        private byte levelBase;

        public byte LevelBase
        {
            get { return levelBase; }
            set
            {
                levelBase = value;
                OnPropertyChanged("LevelBase");
            }
        }
        private CoachEnums.Difficulty difficulty = CoachEnums.Difficulty.Realistisch;

        public CoachEnums.Difficulty Difficulty
        {
            get { return difficulty; }
            set
            {
                difficulty = value;
                OnPropertyChanged("Difficulty");
            }
        }

        private bool difficultyLocked;

        public bool DifficultyLocked
        {
            get { return difficultyLocked; }
            set
            {
                difficultyLocked = value;
                OnPropertyChanged("DifficultyLocked");
            }
        }

        private bool unlockDifficulty;

        public bool UnlockDifficulty
        {
            get { return unlockDifficulty; }
            set
            {
                unlockDifficulty = value;
                OnPropertyChanged("UnlockDifficulty");
            }
        }

        public byte DifficultyByte
        {
            // Packs the difficulty value into the low three bits and sets bit 7 only when
            // difficultyLocked is true and unlockDifficulty is false. For example, a locked
            // difficulty value of 2 gives 0x82, and the same with UnlockDifficulty set gives 0x02.
            // It has no setter and raises no notification of its own.
            get { return (byte)(((byte)difficulty & 0x7) | (difficultyLocked && !unlockDifficulty ? 0x80 : 0)); }
        }

        private CoachEnums.CareerMode careerMode = CoachEnums.CareerMode.Career;

        public CoachEnums.CareerMode CareerMode
        {
            get { return careerMode; }
            set
            {
                careerMode = value;
                OnPropertyChanged("CareerMode");
                // CareerEndYear indexes CareerYears by careerMode, so its binding is refreshed
                // here too.
                OnPropertyChanged("CareerEndYear");
            }
        }

        /// <summary>
        /// Career length in seasons, indexed by the numeric value of CareerMode; only CareerEndYear
        /// reads it.
        /// </summary>
        private static readonly short[] CareerYears = { 1, 2, 3, 4, 5, 10, 20, 50, 100 };

        private short careerStartSeason = 1;

        public short CareerStartSeason
        {
            get { return careerStartSeason; }
            set
            {
                careerStartSeason = value;
                OnPropertyChanged("CareerStartSeason");
                OnPropertyChanged("CareerStartYear");
                OnPropertyChanged("CareerEndYear");
            }
        }

        /// <summary>
        /// CurrentSeason and CurrentYear raise no notification, so bindings to CareerStartYear and
        /// CareerEndYear are not refreshed when these two change.
        /// </summary>
        public short CurrentSeason { get; set; }

        public short CurrentYear { get; set; }

        public int CareerStartYear
        {
            // Converts the start season to a year through the fixed offset CurrentYear -
            // CurrentSeason. For example, year 12 in season 5 with start season 3 gives 12 - 5 + 3
            // = 10.
            get { return CurrentYear - CurrentSeason + careerStartSeason; }
            // Inverse of the getter, cast to short and written through CareerStartSeason so that
            // all three notifications fire.
            set { CareerStartSeason = (short)(value - CurrentYear + CurrentSeason); }
        }

        public int? CareerEndYear
        {
            // When the mode's numeric value indexes CareerYears, the last year is the start year
            // plus that many seasons minus one: start year 10 with index 5 (10 seasons) gives 19.
            // Any mode value outside 0..8 yields null.
            get { return ((short)careerMode >= 0 && (short)careerMode < CareerYears.Length ? CareerStartYear + CareerYears[(short)careerMode] - 1 : default(int?)); }
        }

        private short retirementAge = 80;

        public short RetirementAge
        {
            get { return retirementAge; }
            set
            {
                retirementAge = value;
                OnPropertyChanged("RetirementAge");
            }
        }

        private CoachEnums.TrainingResult trainingResult;

        public CoachEnums.TrainingResult TrainingResult
        {
            get { return trainingResult; }
            set
            {
                trainingResult = value;
                OnPropertyChanged("TrainingResult");
            }
        }

        /// <summary>
        /// Auto-property with no notification; it stays null until assigned.
        /// </summary>
        public CoachAchievements Achievements { get; set; }

        private ushort games;

        public ushort Games
        {
            get { return games; }
            set
            {
                games = value;
                OnPropertyChanged("Games");
                OnPropertyChanged("WinPercentage");
            }
        }

        private ushort wins;

        public ushort Wins
        {
            get { return wins; }
            set
            {
                wins = value;
                OnPropertyChanged("Wins");
                OnPropertyChanged("WinPercentage");
            }
        }

        public double WinPercentage
        {
            // Gives the share of games won as a percentage, or 0 when no games are recorded so
            // nothing is divided by zero. For example, 30 wins in 40 games gives 75.0.
            get { return games != 0 ? (double)wins / games * 100.0 : 0; }
        }

        private CoachEnums.ManagerImage image;

        public CoachEnums.ManagerImage Image
        {
            get { return image; }
            set
            {
                image = value;
                OnPropertyChanged("Image");
            }
        }

        private bool hasImage;

        public bool HasImage
        {
            get { return hasImage; }
            set
            {
                hasImage = value;
                OnPropertyChanged("HasImage");
            }
        }

        public const byte MinLevel = 0;
        public const byte MaxLevel = 15;
        /// <summary>
        /// One entry per level from MinLevel to MaxLevel, which makes 16; it sizes
        /// CompetencyLevels.
        /// </summary>
        public const int LevelCount = MaxLevel + 1;
        public const int MaxTrainers = 4;
        /// <summary>Stored name lengths: the 9 and 15 characters plus the closing NUL.</summary>
        public const int FirstnameSize = 10;
        public const int LastnameSize = 16;
        /// <summary>
        /// Sizes the Stocks array created below.
        /// </summary>
        public const int MaxStocks = 6;

        private int wealth;

        public int Wealth
        {
            get { return wealth; }
            set
            {
                wealth = value;
                OnPropertyChanged("Wealth");
            }
        }

        private PlayerEnums.Country currentCountry;

        public PlayerEnums.Country CurrentCountry
        {
            get { return currentCountry; }
            set
            {
                currentCountry = value;
                OnPropertyChanged("CurrentCountry");
            }
        }

        private byte currentClubId;

        public byte CurrentClubId
        {
            get { return currentClubId; }
            set
            {
                currentClubId = value;
                OnPropertyChanged("CurrentClubId");
            }
        }

        private int salary;

        public int Salary
        {
            get { return salary; }
            set
            {
                salary = value;
                OnPropertyChanged("Salary");
            }
        }

        private int pointBonus;

        public int PointBonus
        {
            get { return pointBonus; }
            set
            {
                pointBonus = value;
                OnPropertyChanged("PointBonus");
            }
        }

        private int cupRoundBonus;

        public int CupRoundBonus
        {
            get { return cupRoundBonus; }
            set
            {
                cupRoundBonus = value;
                OnPropertyChanged("CupRoundBonus");
            }
        }

        private int titleBonus;

        public int TitleBonus
        {
            get { return titleBonus; }
            set
            {
                titleBonus = value;
                OnPropertyChanged("TitleBonus");
            }
        }

        private int seasonGoalBonus;

        public int SeasonGoalBonus
        {
            get { return seasonGoalBonus; }
            set
            {
                seasonGoalBonus = value;
                OnPropertyChanged("SeasonGoalBonus");
            }
        }

        private CoachEnums.SeasonGoal seasonGoal;

        public CoachEnums.SeasonGoal SeasonGoal
        {
            get { return seasonGoal; }
            set
            {
                seasonGoal = value;
                OnPropertyChanged("SeasonGoal");
            }
        }

        private ushort contractYearsLeft;

        public ushort ContractYearsLeft
        {
            get { return contractYearsLeft; }
            set
            {
                contractYearsLeft = value;
                OnPropertyChanged("ContractYearsLeft");
                OnPropertyChanged("CanNegotiateOffers");
            }
        }

        private byte boardRelease;

        public byte BoardRelease
        {
            get { return boardRelease; }
            set
            {
                boardRelease = value;
                OnPropertyChanged("BoardRelease");
                OnPropertyChanged("HasBoardRelease");
                OnPropertyChanged("CanNegotiateOffers");
            }
        }

        public bool HasBoardRelease
        {
            get { return boardRelease != 0; }
            // Setting true keeps an existing non-zero value and otherwise stores 1; setting false
            // stores 0. Writing through BoardRelease raises all three dependent notifications.
            set { BoardRelease = value ? (boardRelease != 0 ? boardRelease : (byte)1) : (byte)0; }
        }

        private short boardTrustBase;

        public short BoardTrustBase
        {
            get { return boardTrustBase; }
            set
            {
                boardTrustBase = value;
                OnPropertyChanged("BoardTrustBase");
                OnPropertyChanged("BoardTrust");
            }
        }

        private int boardTrustBonus;

        public int BoardTrustBonus
        {
            get { return boardTrustBonus; }
            set
            {
                boardTrustBonus = value;
                OnPropertyChanged("BoardTrustBonus");
                OnPropertyChanged("BoardTrust");
            }
        }

        public const byte MaxBoardTrust = 100;

        public byte BoardTrust
        {
            get { return EffectiveBoardTrust(boardTrustBase, boardTrustBonus); }
            // Stores the base that reproduces the clamped trust once the bonus is added. For
            // example, trust 150 with bonus 20 clamps to 100 and stores base 80, which reads back
            // as 100.
            set { BoardTrustBase = BoardTrustBaseFor(value, boardTrustBonus); }
        }

        // The evaluated trust (clamped 0..100); the bonus is added only when evaluating.
        public static byte EffectiveBoardTrust(short trustBase, int bonus)
        {
            // Base 90 with bonus 25 sums to 115 and returns 100; base -5 with bonus 0 returns 0.
            return (byte)Math.Max(0, Math.Min(MaxBoardTrust, trustBase + bonus));
        }

        public static short BoardTrustBaseFor(int trust, int bonus)
        {
            // Clamps the requested trust to 0..100 before subtracting the bonus, so the base may
            // become negative. Trust 10 with bonus 20 gives base -10, which EffectiveBoardTrust
            // reads back as 10.
            return (short)(Math.Min(MaxBoardTrust, Math.Max(0, trust)) - bonus);
        }

        private ushort extensionOption;

        public ushort ExtensionOption
        {
            get { return extensionOption; }
            set
            {
                extensionOption = value;
                OnPropertyChanged("ExtensionOption");
                OnPropertyChanged("HasExtensionOption");
            }
        }

        public bool HasExtensionOption
        {
            get { return extensionOption != 0; }
            // Same pattern as HasBoardRelease: true keeps a non-zero option or stores 1, and false
            // stores 0.
            set { ExtensionOption = value ? (extensionOption != 0 ? extensionOption : (ushort)1) : (ushort)0; }
        }

        private ushort perks;

        public ushort Perks
        {
            get { return perks; }
            set
            {
                perks = value;
                OnPropertyChanged("Perks");
                // Vehicle and Housing are both decoded from perks, so both are refreshed on every
                // change.
                OnPropertyChanged("Vehicle");
                OnPropertyChanged("Housing");
            }
        }

        /// <summary>
        /// Vehicle perks use the even bits 0, 2, 4, 6, 8 and 10, and housing perks use the odd bits
        /// 1 to 11, so the two categories share one word without overlap. Their enum values act as
        /// bit indices into this word.
        /// </summary>
        private const ushort VehiclePerkMask = 0x0555;
        private const ushort HousingPerkMask = 0x0aaa;

        public CoachEnums.VehiclePerk Vehicle
        {
            // Returns the index of the highest vehicle bit that is set, or -1 when none is. Perks
            // 0x0014 has bits 2 and 4 set, both even, so it reads as 4.
            get { return (CoachEnums.VehiclePerk)HighestBit(perks & VehiclePerkMask); }
            // Replaces every vehicle bit with the single bit named by the enum value, and a
            // negative value clears the category. The getter reads the value back only if it is a
            // bit index inside VehiclePerkMask.
            set { Perks = WithPerk(perks, VehiclePerkMask, (int)value); }
        }

        public CoachEnums.HousingPerk Housing
        {
            get { return (CoachEnums.HousingPerk)HighestBit(perks & HousingPerkMask); }
            // Same as Vehicle but with HousingPerkMask; setting one category leaves the other's
            // bits unchanged.
            set { Perks = WithPerk(perks, HousingPerkMask, (int)value); }
        }

        /// <summary>
        /// Shifts right until no set bit remains and keeps the last position that held a 1, so the
        /// result is the highest set bit; 0 gives -1. Callers pass masked ushort values, which are
        /// never negative.
        /// </summary>
        private static int HighestBit(int value)
        {
            int bit = -1;

            for (int i = 0; (value >> i) != 0; i++)
            {
                if (((value >> i) & 1) != 0)
                {
                    bit = i;
                }
            }

            return bit;
        }

        private static ushort WithPerk(ushort perks, ushort categoryMask, int bit)
        {
            // For perks 0x0016 and the vehicle mask, rest keeps the housing bit 0x0002; adding bit
            // 4 then gives 0x0012.
            int rest = perks & ~categoryMask;

            return (ushort)(bit >= 0 ? rest | (1 << bit) : rest);
        }

        public bool CanNegotiateOffers
        {
            // True when the release-clause bit is set, a board release is recorded, or fewer than
            // two contract years remain. ContractYearsLeft, BoardRelease and ReleaseClause each
            // raise this notification.
            get { return HasReleaseClause || HasBoardRelease || ContractYearsLeft < 2; }
        }

        private PlayerEnums.Country countryNextSeason;

        public PlayerEnums.Country CountryNextSeason
        {
            get { return countryNextSeason; }
            set
            {
                countryNextSeason = value;
                OnPropertyChanged("CountryNextSeason");
            }
        }

        private byte clubIdNextSeason;

        public byte ClubIdNextSeason
        {
            get { return clubIdNextSeason; }
            set
            {
                clubIdNextSeason = value;
                OnPropertyChanged("ClubIdNextSeason");
            }
        }

        private byte releaseClause;

        public byte ReleaseClause
        {
            get { return releaseClause; }
            set
            {
                releaseClause = value;
                OnPropertyChanged("ReleaseClause");
                OnPropertyChanged("HasReleaseClause");
                OnPropertyChanged("IsReleaseClausePublished");
                OnPropertyChanged("CanNegotiateOffers");
            }
        }

        /// <summary>
        /// Bit 0 marks an existing clause and bit 7 marks it as published; the two properties below
        /// leave the other bits of releaseClause unchanged.
        /// </summary>
        private const byte ReleaseClauseBit = 0x01;
        private const byte ReleaseClausePublishedBit = 0x80;

        public bool HasReleaseClause
        {
            get { return (releaseClause & ReleaseClauseBit) != 0; }
            // Setting true adds only the clause bit; setting false clears the clause and published
            // bits together.
            set { ReleaseClause = value ? (byte)(releaseClause | ReleaseClauseBit) : (byte)(releaseClause & ~(ReleaseClauseBit | ReleaseClausePublishedBit)); }
        }

        public bool IsReleaseClausePublished
        {
            get { return (releaseClause & ReleaseClausePublishedBit) != 0; }
            // Publishing also sets the clause bit, while unpublishing clears only bit 7 and keeps
            // the clause. Through these two setters, the published bit is never set without the
            // clause bit.
            set { ReleaseClause = value ? (byte)(releaseClause | ReleaseClauseBit | ReleaseClausePublishedBit) : (byte)(releaseClause & ~ReleaseClausePublishedBit); }
        }

        public const byte MaxStanding = 100;

        private byte nerves;

        public byte Nerves
        {
            get { return nerves; }
            set
            {
                nerves = value;
                OnPropertyChanged("Nerves");
            }
        }

        /// <summary>
        /// Auto-property with no change notification.
        /// </summary>
        public short NervesWeeks { get; set; }

        private byte publicStanding;

        public byte PublicStanding
        {
            get { return publicStanding; }
            set
            {
                publicStanding = value;
                OnPropertyChanged("PublicStanding");
            }
        }

        private byte fanStanding;

        public byte FanStanding
        {
            get { return fanStanding; }
            set
            {
                fanStanding = value;
                OnPropertyChanged("FanStanding");
            }
        }

        private byte mediaBase;

        public byte MediaBase
        {
            get { return mediaBase; }
            set
            {
                mediaBase = value;
                OnPropertyChanged("MediaBase");
                // MediaStanding is computed from mediaBase, so its binding is refreshed as well.
                OnPropertyChanged("MediaStanding");
            }
        }

        private int MediaFactor
        {
            // Scale factor taken from the Ausstrahlung value of the competency entry for the
            // current level; levels above MaxLevel read the last entry. For example, a value of 5
            // gives (5 + 20) * 4 = 100. Changing the level or that competency raises no
            // MediaStanding notification.
            get { return (CompetencyLevels[Math.Min(level, MaxLevel)].Get(CoachEnums.CompetencyKey.Ausstrahlung) + 20) * 4; }
        }

        public byte MediaStanding
        {
            // Scales the stored base by MediaFactor percent and clamps the result to 0..100. With
            // factor 120, base 60 gives 72, while base 90 gives 108 and is clamped to 100.
            get { return (byte)Math.Max(0, Math.Min((int)MaxStanding, MediaFactor * mediaBase / 100)); }
            // Inverts the getter, rounding up as (value * 100 + factor - 1) / factor after
            // clamping value to 100, and caps the base at 127. For example, value 50 with factor
            // 120 gives 5119 / 120 = 42, which reads back as 120 * 42 / 100 = 50.
            set { MediaBase = (byte)Math.Min(127, (Math.Min((int)value, MaxStanding) * 100 + MediaFactor - 1) / MediaFactor); }
        }

        private PlayerEnums.Country nationalTeam;

        public PlayerEnums.Country NationalTeam
        {
            get { return nationalTeam; }
            set
            {
                nationalTeam = value;
                OnPropertyChanged("NationalTeam");
                OnPropertyChanged("IsNationalCoach");
            }
        }

        public bool IsNationalCoach
        {
            // A country value of 0 means no national team.
            get { return nationalTeam != (PlayerEnums.Country)0; }
        }

        private int nationalSalary;

        public int NationalSalary
        {
            get { return nationalSalary; }
            set
            {
                nationalSalary = value;
                OnPropertyChanged("NationalSalary");
            }
        }

        private int nationalRoundBonus;

        public int NationalRoundBonus
        {
            get { return nationalRoundBonus; }
            set
            {
                nationalRoundBonus = value;
                OnPropertyChanged("NationalRoundBonus");
            }
        }

        private bool isNationalTeamPending;

        public bool IsNationalTeamPending
        {
            get { return isNationalTeamPending; }
            set
            {
                isNationalTeamPending = value;
                OnPropertyChanged("IsNationalTeamPending");
            }
        }

        private bool hasNationalTeam;

        public bool HasNationalTeam
        {
            get { return hasNationalTeam; }
            set
            {
                hasNationalTeam = value;
                OnPropertyChanged("HasNationalTeam");
            }
        }

        private Addresses addresses;

        public Addresses Addresses
        {
            get { return addresses; }
            set
            {
                addresses = value;
                OnPropertyChanged("Addresses");
            }
        }

        /// <summary>
        /// Created once per coach; the reference cannot be replaced, only changed in place.
        /// </summary>
        public CoachLevelState LevelState { get; } = new CoachLevelState();

        /// <summary>
        /// Sixteen separate entries, one for each level 0..15, so they share no state; MediaFactor
        /// indexes this array by level.
        /// </summary>
        public CoachCompetencyLevel[] CompetencyLevels { get; } = Enumerable.Range(0, LevelCount).Select(_ => new CoachCompetencyLevel()).ToArray();

        /// <summary>
        /// Six separate Stock instances, matching MaxStocks.
        /// </summary>
        public Stock[] Stocks { get; } = new Stock[MaxStocks] { new Stock(), new Stock(), new Stock(), new Stock(), new Stock(), new Stock() };

        public List<NationalFriendly> Friendlies { get; } = new List<NationalFriendly>();

        /// <summary>
        /// Keyed by country, so each country holds at most one tip. The key is separate from
        /// ChampionTip.Country, which raises no notification.
        /// </summary>
        public Dictionary<PlayerEnums.Country, ChampionTip> ChampionTips { get; } = new Dictionary<PlayerEnums.Country, ChampionTip>();
    }
}
