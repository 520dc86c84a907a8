/*
 * Holds the game's memory layout as fixed numbers and hands them out through read-only static
 * getters, so callers read addresses, strides, capacities and byte patterns from this one class.
 * Most values are private uint or int constants that their getters return unchanged. The byte,
 * uint and int arrays sit in static readonly fields, and every array-typed property returns a
 * fresh Clone, so a caller that edits its copy leaves the shared table untouched. A second set
 * keeps addresses as hexadecimal strings, which GogOffset parses and the fields at the end combine
 * through Tools.SumHex while the type initializer runs.
 */
namespace ObmeLia.Controller
{
    using ObmeLia.Model;
    using System;
    using System.Collections.Generic;

    /** Static address book for the trainer: base addresses, offsets, strides, capacities and code patterns of the game's memory layout. */
    internal static class Settings
    {
        /// <summary>
        /// Used only as the count half of AllClubInitialOffset. ClubRecordCount returns its own
        /// literal 295, not this 294, so changing one does not change the other.
        /// </summary>
        private const ushort clubCount = 294;
        /// <summary>
        /// Used only as the count half of NonPlayableInitialOffset, paired there with
        /// AddressType.NON_PLAYABLE.
        /// </summary>
        private const ushort nonPlayableCount = 130;
        /// <summary>
        /// Kept as a hex string with a "0x" prefix, not as a uint like the offsets below.
        /// PlayerAddress takes it once as it stands and once combined with gogOffset through
        /// Tools.SumHex.
        /// </summary>
        private const string playerAddress = "0x423690";
        /// <summary>
        /// Holds the same text as countrySelectionAddress, so ClubAddress and
        /// CountrySelectionAddress come out equal until one of the two constants is changed. Read
        /// as hexadecimal, 0x400710 is 4196112, which is clubCacheTableOffset (4196104) plus
        /// clubCachePointerOffset (8).
        /// </summary>
        private const string clubAddress = "0x400710";
        /// <summary>
        /// A separate constant from clubAddress although the text is identical;
        /// CountrySelectionAddress is built from this one alone.
        /// </summary>
        private const string countrySelectionAddress = "0x400710";
        /// <summary>
        /// A hexadecimal string without "0x": GogOffset parses it in base 16 to 12608, not 3140,
        /// and the address arrays at the end pass the raw string to Tools.SumHex.
        /// </summary>
        private const string gogOffset = "3140";
        /// <summary>
        /// Returned as a string by PlayerOffset. Read as hexadecimal, "178" is 376, the same number
        /// as playerCacheStride; the two are separate constants and do not follow each other.
        /// </summary>
        private const string playerOffset = "178";
        /// <summary>
        /// Returned as a string by ClubOffset. Read as hexadecimal, "770" is 1904, equal to
        /// clubRecordStride, which is kept separately as a uint.
        /// </summary>
        private const string clubOffset = "770";
        /// <summary>
        /// Returned as a string by AllTraineeOffset. Read as hexadecimal, "1A" is 26, equal to
        /// youthStride.
        /// </summary>
        private const string allTraineeOffset = "1A";
        /// <summary>
        /// Returned as a string by NonPlayableOffset. Read as hexadecimal, "138" is 312, equal to
        /// europeanClubStride.
        /// </summary>
        private const string nonPlayableOffset = "138";
        /// <summary>
        /// The string half of AllClubInitialOffset; as hexadecimal it is 413608. Like gogOffset it
        /// carries no "0x" prefix.
        /// </summary>
        private const string allClubInitialOffset = "64FA8";
        /// <summary>
        /// The string half of NonPlayableInitialOffset; as hexadecimal it is 4002192.
        /// </summary>
        private const string nonPlayableInitialOffset = "3D1190";
        /// <summary>
        /// The pointer, end-pointer and count offsets sit 4 bytes apart: 8379736, 8379740 and
        /// 8379744.
        /// </summary>
        private const uint namePoolPointerOffset = 8379736u;
        private const uint namePoolEndPointerOffset = 8379740u;
        private const uint namePoolCountOffset = 8379744u;
        /// <summary>
        /// Lies 2016 bytes past namePoolCountOffset (8381760 − 8379744).
        /// </summary>
        private const uint namePoolTableOffset = 8381760u;
        /// <summary>
        /// Returned as int, not uint, like the other capacities and counts here; only offsets and
        /// strides are uint.
        /// </summary>
        private const int namePoolCapacity = 250000;
        private const int namePoolTableCapacity = 30012;
        /// <summary>
        /// At the 200-byte stride, the 14990 records of playerRecordCapacity span 2,998,000 bytes
        /// from here, up to offset 8332648.
        /// </summary>
        private const uint playerRecordTableOffset = 5334648u;
        /// <summary>
        /// Every playerRecord field offset in this class stays below this stride; the highest is
        /// playerRecordLeagueBanEndOffset at 190.
        /// </summary>
        private const uint playerRecordStride = 200u;
        private const uint playerRecordLevelOffset = 10u;
        /// <summary>
        /// Age sits 2 bytes before level (8 and 10), and position follows level at 11.
        /// </summary>
        private const uint playerRecordAgeOffset = 8u;
        /// <summary>
        /// Part of a run of single values between 4351440 and 4351784, a span of 344 bytes that
        /// also holds the season index, calendar, interest rates and country fields.
        /// </summary>
        private const uint ageReferenceYearOffset = 4351586u;
        /// <summary>
        /// 4 bytes after ageReferenceYearOffset (4351586).
        /// </summary>
        private const uint activeTrainerCountOffset = 4351590u;
        private const uint mitspielerOrderTableOffset = 4351520u;
        /// <summary>
        /// Per-slot fields below are measured from the start of one slot; the highest of them,
        /// coachSlotNationalTeamOffset at 6294, stays inside the 6488-byte stride.
        /// </summary>
        private const uint coachSlotTableOffset = 4546216u;
        private const uint coachSlotStride = 6488u;
        /// <summary>
        /// Its national-team, salary and bonus fields at 8432, 8440 and 8444 end 4 bytes before the
        /// 8448-byte stride, so they are the tail of each record.
        /// </summary>
        private const uint coachRecordTableOffset = 3811120u;
        private const uint coachRecordStride = 8448u;
        /// <summary>
        /// 6 bytes after coachImageRecordOffset (3853020); competency records repeat every 352
        /// bytes.
        /// </summary>
        private const uint coachCompetencyRecordOffset = 3853026u;
        private const uint coachCompetencyRecordStride = 352u;
        private const uint coachImageRecordOffset = 3853020u;
        /// <summary>
        /// With national salary at 8440 and bonus at 8444, the three fields occupy the last 16
        /// bytes of a 8448-byte coach record.
        /// </summary>
        private const uint coachRecordNationalTeamOffset = 8432u;
        private const uint coachRecordNationalSalaryOffset = 8440u;
        private const uint coachRecordNationalBonusOffset = 8444u;
        /// <summary>
        /// Bet entries start at 6772 and repeat every 32 bytes; coachBetChampionOffset (24) is
        /// measured inside one entry.
        /// </summary>
        private const uint coachRecordBetOffset = 6772u;
        private const uint coachRecordBetStride = 32u;
        private const uint coachBetChampionOffset = 24u;
        /// <summary>
        /// One length, coachLevelBlockLength (20), serves both the slot block at 6176 and the
        /// record block at 6932. In a slot, 6176 + 20 = 6196, which is coachSlotWeekOffset, so the
        /// week field follows right after the level block.
        /// </summary>
        private const uint coachSlotLevelBlockOffset = 6176u;
        private const uint coachRecordLevelBlockOffset = 6932u;
        private const uint coachLevelBlockLength = 20u;
        /// <summary>
        /// Both flag blocks share coachFlagsLength (8). The record flags at 8376 lie 2096 bytes
        /// further into their structure than the slot flags at 6280, the same gap as between the
        /// two week offsets.
        /// </summary>
        private const uint coachSlotFlagsOffset = 6280u;
        private const uint coachRecordFlagsOffset = 8376u;
        private const uint coachFlagsLength = 8u;
        /// <summary>
        /// Both values are offsets inside one coach slot and sit 10 bytes apart (170 and 180).
        /// </summary>
        private const uint coachSlotSeriesOffset = 180u;
        private const uint coachSlotLastLevelChangeOffset = 170u;
        /// <summary>
        /// Sits 20 bytes before coachRecordBetOffset (6752 and 6772).
        /// </summary>
        private const uint coachRecordSabotageOffset = 6752u;
        /// <summary>
        /// 20 entries at a stride of 122 cover 2440 bytes from this offset.
        /// </summary>
        private const uint naturalisationTableOffset = 4050774u;
        private const uint naturalisationTableStride = 122u;
        /// <summary>
        /// Returned as int; NaturalisationTableLength is a separate literal 122 that equals
        /// naturalisationTableStride only by value.
        /// </summary>
        private const int naturalisationEntries = 20;
        private const uint coachAchievementsOffset = 4043136u;
        private const uint coachAchievementsStride = 1552u;
        private const uint seasonIndexOffset = 4351584u;
        /// <summary>
        /// The highest coach-slot field offset here; 194 bytes remain before the 6488-byte stride
        /// ends.
        /// </summary>
        private const uint coachSlotNationalTeamOffset = 6294u;
        /// <summary>
        /// Entries repeat every 8 bytes.
        /// </summary>
        private const uint nationalCoachTableOffset = 8510128u;
        private const uint nationalCoachEntryStride = 8u;
        private const uint nationalTeamRecordTableOffset = 4051392u;
        private const uint nationalTeamCoachPostOffset = 134u;
        /// <summary>
        /// A ushort club id, not an offset; the club-count constants stay at 294 and 295, both
        /// above this 200.
        /// </summary>
        private const ushort nationalTeamClubId = 200;
        private const int nationalTeamSquadCapacity = 22;
        /// <summary>
        /// Returned as int by PlayerRecordCapacity; the span it implies is worked out at
        /// playerRecordTableOffset.
        /// </summary>
        private const int playerRecordCapacity = 14990;
        /// <summary>
        /// Start year (4351606) and day counter (4351608) sit 2 bytes apart; daysPerYearOffset lies
        /// 176 bytes further on at 4351784.
        /// </summary>
        private const uint startYearOffset = 4351606u;
        private const uint dayCounterOffset = 4351608u;
        private const uint daysPerYearOffset = 4351784u;
        private const uint calendarTableOffset = 4589212u;
        private const uint globalCounterOffset = 4351596u;
        /// <summary>
        /// The league range table lies 832 bytes after this one (2890840 − 2890008).
        /// </summary>
        private const uint leagueSystemByCountryOffset = 2890008u;
        private const uint leagueRangeTableOffset = 2890840u;
        /// <summary>
        /// 13 leagues (leagueCount) at 2536 bytes each cover 32968 bytes from here.
        /// </summary>
        private const uint leagueTableOffset = 3980264u;
        private const uint leagueStride = 2536u;
        /// <summary>
        /// Club ids start 10 bytes into a league, after matchdays at 2, country at 4 and played at
        /// 6; the grid starts at 1162, and leagueMaxClubs caps a league at 24 clubs.
        /// </summary>
        private const uint leagueClubIdsOffset = 10u;
        /// <summary>
        /// Count at 4351550 and list at 4351556 bracket mainCountryOffset at 4351552.
        /// </summary>
        private const uint bonusCountryCountOffset = 4351550u;
        private const uint bonusCountryListOffset = 4351556u;
        private const uint leagueMatchdaysOffset = 2u;
        private const uint leagueCountryOffset = 4u;
        private const uint leaguePlayedOffset = 6u;
        private const uint leagueGridOffset = 1162u;
        /// <summary>
        /// Returned as int; together with leagueCount it sets the size limits, while the uint
        /// values around it are byte offsets.
        /// </summary>
        private const int leagueMaxClubs = 24;
        private const int leagueCount = 13;
        private const uint mainCountryOffset = 4351552u;
        private const uint halfWeekOffset = 4351594u;
        /// <summary>
        /// Both half-week values are short, not uint, so they match a 16-bit value rather than an
        /// address; 12 and 98 are values, not offsets.
        /// </summary>
        private const short halfWeekCupDraw = 12;
        private const short halfWeekSeasonEnd = 98;
        private const uint europeanClubCountOffset = 2889928u;
        private const uint europeanFirstClubOffset = 4351440u;
        private const uint europeanClubBaseOffset = 8338776u;
        /// <summary>
        /// European club entries repeat every 312 bytes, and the country field lies 115 bytes into
        /// one entry.
        /// </summary>
        private const uint europeanClubStride = 312u;
        private const uint europeanClubCountryOffset = 115u;
        /// <summary>
        /// The runner-up, further-teams, winner and champion offsets all fall between 3147232 and
        /// 3158120, alongside the cupPotLists offsets.
        /// </summary>
        private const uint cupChampionOffset = 3158120u;
        private const uint cupWinnerOffset = 3156480u;
        private const uint cupRunnerUpOffset = 3147232u;
        private const uint cupFurtherTeamsOffset = 3147984u;
        /// <summary>
        /// 46 pairings at a stride of 14 cover 644 bytes, ending at 3147980, 4 bytes short of
        /// cupFurtherTeamsOffset (3147984).
        /// </summary>
        private const uint uiCupPairingsOffset = 3147336u;
        private const int uiCupPairings = 46;
        private const uint cupPairingStride = 14u;
        /// <summary>
        /// From here to transferLoanOffset the values locate functions and call sites; the matching
        /// byte patterns are the static readonly arrays further down.
        /// </summary>
        private const uint jobOfferPresentCallSiteOffset = 1990633u;
        private const uint jobOfferPresentFunctionOffset = 2266864u;
        private const uint jobOfferAddFunctionOffset = 1525568u;
        private const uint jobOfferListOffset = 3717640u;
        private const uint transferMarketFunctionOffset = 2321248u;
        /// <summary>
        /// Lies 7 bytes after transferMoveOffset (2077831 and 2077824).
        /// </summary>
        private const uint transferDeadlineCallSiteOffset = 2077831u;
        private const uint transferDeadlineFunctionOffset = 2275328u;
        private const uint transferFetchPlayerOffset = 1582912u;
        private const uint transferReleasePlayerOffset = 1583216u;
        private const uint transferFetchClubOffset = 1596160u;
        private const uint transferReleaseClubOffset = 1596496u;
        private const uint transferBuildContractOffset = 2075776u;
        private const uint transferMoveOffset = 2077824u;
        private const uint transferLoanOffset = 2078480u;
        private const uint moneyFactorOffset = 3718072u;
        /// <summary>
        /// Squad entries begin 2448 bytes into the club structure; clubSquadCountOffset (230) and
        /// clubSquadCapacity (30) go with it.
        /// </summary>
        private const uint clubSquadOffset = 2448u;
        private const uint clubSquadCountOffset = 230u;
        private const int clubSquadCapacity = 30;
        /// <summary>
        /// With a 1904-byte stride, the 295 records of ClubRecordCount span 560,000 + 1,680 =
        /// 561,680 bytes from here.
        /// </summary>
        private const uint clubRecordTableOffset = 4750504u;
        private const uint clubRecordStride = 1904u;
        /// <summary>
        /// The ClubRecord and Club variants of the season goal (257 and 268) and of the listed flag
        /// (266 and 277) differ by the same 11 bytes.
        /// </summary>
        private const uint clubRecordSeasonGoalOffset = 257u;
        private const uint clubSeasonGoalOffset = 268u;
        private const uint clubRecordListedOffset = 266u;
        private const uint clubListedOffset = 277u;
        /// <summary>
        /// Ticket fields sit back to back: discount at 624, quota at 625, standing price at 626 and
        /// seat price at 628.
        /// </summary>
        private const uint clubSeasonTicketDiscountOffset = 624u;
        private const uint clubSeasonTicketQuotaOffset = 625u;
        private const uint clubStandingPriceOffset = 626u;
        private const uint clubSeatPriceOffset = 628u;
        private const uint clubSecurityOffset = 684u;
        /// <summary>
        /// The planned law firm, statistics and computer bytes at 880 to 882 are each 3 bytes
        /// before their current counterparts at 883 to 885.
        /// </summary>
        private const uint clubPlannedLawFirmOffset = 880u;
        private const uint clubPlannedStatisticsOffset = 881u;
        private const uint clubPlannedComputerOffset = 882u;
        private const uint clubLawFirmOffset = 883u;
        private const uint clubStatisticsOffset = 884u;
        private const uint clubComputerOffset = 885u;
        /// <summary>
        /// The slush fund at 324, its rate at 328 and clubBriberyOffset at 330 sit close together
        /// in one club structure.
        /// </summary>
        private const uint clubSlushFundOffset = 324u;
        private const uint clubSlushFundRateOffset = 328u;
        /// <summary>
        /// 8 loan slots of 20 bytes end at 348 + 160 = 508, exactly where clubInvestmentsOffset
        /// begins; 6 investment slots of 16 bytes then end at 604.
        /// </summary>
        private const uint clubLoansOffset = 348u;
        private const uint clubLoanStride = 20u;
        private const int clubLoanSlots = 8;
        private const uint clubInvestmentsOffset = 508u;
        private const uint clubInvestmentStride = 16u;
        private const int clubInvestmentSlots = 6;
        /// <summary>
        /// The over-limit, deposit, overdraft and loan rates sit 2 bytes apart (4351748 to
        /// 4351754); call money follows at 4351758 and the investment index at 4351760.
        /// </summary>
        private const uint interestOverLimitOffset = 4351748u;
        private const uint interestDepositOffset = 4351750u;
        private const uint interestOverdraftOffset = 4351752u;
        private const uint interestLoanOffset = 4351754u;
        private const uint interestCallMoneyOffset = 4351758u;
        private const uint investmentIndexOffset = 4351760u;
        /// <summary>
        /// Lies 5281 bytes past investmentIndexOffset, outside the run of single values that ends
        /// at daysPerYearOffset.
        /// </summary>
        private const uint corporationTaxOffset = 4357041u;
        /// <summary>
        /// Day of month (4351602) and month (4351604) are 2 bytes apart, just before
        /// startYearOffset (4351606).
        /// </summary>
        private const uint dayOfMonthOffset = 4351602u;
        private const uint monthOffset = 4351604u;
        private const uint clubLegalCostsOffset = 900u;
        private const uint clubOverdraftLimitOffset = 924u;
        private const uint clubPublicImageOffset = 270u;
        private const uint clubLicenceOffset = 255u;
        private const uint clubRequirementsOffset = 256u;
        /// <summary>
        /// Debt, spectator and salary limits take consecutive bytes 1172 to 1174; the transfer
        /// limit follows at 1176.
        /// </summary>
        private const uint clubDebtLimitOffset = 1172u;
        private const uint clubSpectatorLimitOffset = 1173u;
        private const uint clubSalaryLimitOffset = 1174u;
        private const uint clubTransferLimitOffset = 1176u;
        private const uint clubBriberyOffset = 330u;
        private const uint clubShortCampOffset = 4212u;
        private const uint clubSponsorRequestsOffset = 252u;
        private const uint clubScoutSpendingOffset = 764u;
        /// <summary>
        /// Match entries repeat every 620 bytes; matchTeamFactorOffset (28) is measured inside one
        /// entry.
        /// </summary>
        private const uint matchTableOffset = 4383840u;
        private const uint matchStride = 620u;
        private const uint matchClockOffset = 8539664u;
        /// <summary>
        /// Line-up at 2300 and bench at 2322 are 22 bytes apart.
        /// </summary>
        private const uint clubLineUpOffset = 2300u;
        private const uint clubBenchOffset = 2322u;
        private const uint playerMatchFlagsOffset = 132u;
        /// <summary>
        /// Uses the same number, 268, as clubSeasonGoalOffset, but under the ClubRecord name, so
        /// the two are kept apart.
        /// </summary>
        private const uint clubRecordStockOffset = 268u;
        /// <summary>
        /// The fee table lies 48 bytes after departmentCostTableOffset (2891536 − 2891488).
        /// </summary>
        private const uint lawFirmFeeTableOffset = 2891536u;
        private const uint departmentCostTableOffset = 2891488u;
        /// <summary>
        /// Short name at 20, chant at 24 and fan name at 74, so the chant field has at most 50
        /// bytes before the fan name.
        /// </summary>
        private const uint clubRecordShortNameOffset = 20u;
        private const uint clubRecordChantOffset = 24u;
        private const uint clubRecordFanNameOffset = 74u;
        /// <summary>
        /// 6 slots of 12 bytes cover 72 bytes; inside a slot, the parts field is at 4 and the
        /// pointer at 8.
        /// </summary>
        private const uint clubCacheTableOffset = 4196104u;
        private const uint clubCacheStride = 12u;
        private const int clubCacheSlots = 6;
        private const uint clubCachePointerOffset = 8u;
        private const uint clubCachePartsOffset = 4u;
        private const uint leagueBaseTableOffset = 2889712u;
        private const uint leagueClubCountTableOffset = 2890728u;
        /// <summary>
        /// The ClubRecord squad count (222) and squad (1392) differ from the Club-structure values
        /// clubSquadCountOffset (230) and clubSquadOffset (2448).
        /// </summary>
        private const uint clubRecordSquadCountOffset = 222u;
        private const uint clubRecordSquadOffset = 1392u;
        private const uint clubRecordAmateurCountOffset = 1469u;
        private const uint clubRecordAmateursOffset = 1470u;
        private const uint clubRecordIdOffset = 244u;
        private const uint clubRecordCountryOffset = 248u;
        /// <summary>
        /// The amateur count at 2585 and the list at 2588 hold up to clubAmateurCapacity (5)
        /// entries; the ClubRecord counterparts are 1469 and 1470.
        /// </summary>
        private const uint clubAmateurCountOffset = 2585u;
        private const uint clubAmateursOffset = 2588u;
        private const int clubAmateurCapacity = 5;
        /// <summary>
        /// Youth entries repeat every 26 bytes; youthIdOffsets and youthCapacities each hold three
        /// values that go with this stride.
        /// </summary>
        private const uint youthTableOffset = 4681648u;
        private const uint youthStride = 26u;
        /// <summary>
        /// 300 cache slots of 376 bytes cover 112,800 bytes; the copy starts 4 bytes into a slot.
        /// </summary>
        private const uint playerCacheTableOffset = 3865864u;
        private const uint playerCacheStride = 376u;
        private const int playerCacheSlots = 300;
        private const uint playerCacheCopyOffset = 4u;
        /// <summary>
        /// 131072 is 2 to the power 17 (0x20000).
        /// </summary>
        private const uint fixedAddressSearchWindow = 131072u;
        /// <summary>
        /// The context offset lies 200 bytes after the engine offset (3668320 − 3668120).
        /// </summary>
        private const uint interviewEngineOffset = 3668120u;
        private const uint interviewContextOffset = 3668320u;
        private const uint interviewApplyCallSiteOffset = 1018544u;
        /// <summary>
        /// The apply function offset is 176 bytes below its call site (1018368 and 1018544).
        /// </summary>
        private const uint interviewApplyFunctionOffset = 1018368u;
        private const uint interviewMoraleCallSiteOffset = 1018268u;
        private const uint interviewMoraleFunctionOffset = 2095696u;
        private const uint clubOtherCostsOffset = 908u;
        /// <summary>
        /// The limit site and the two brake sites fall within 671 bytes of one another (2042829 to
        /// 2043500); their patterns come from GoalLimitBytes.
        /// </summary>
        private const uint goalLimitSiteOffset = 2042829u;
        private const uint goalHomeBrakeSiteOffset = 2042892u;
        private const uint goalAwayBrakeSiteOffset = 2043500u;
        /// <summary>
        /// The match-init function has two call sites, held in matchInitCallSiteOffsets.
        /// </summary>
        private const uint matchInitFunctionOffset = 2047280u;
        private const uint matchTeamFactorOffset = 28u;
        private const uint clubHumanOffset = 134u;
        private const uint speechTableOffset = 2850128u;
        private const uint speechListCallSiteOffset = 800491u;
        private const uint speechListFunctionOffset = 1844368u;
        /// <summary>
        /// Offset into a dialog structure, not into the module.
        /// </summary>
        private const uint speechDialogClubOffset = 32736u;
        /// <summary>
        /// 8 bytes after clubSpeechOffset (5184 and 5192).
        /// </summary>
        private const uint clubSpeechUsesOffset = 5192u;
        /// <summary>
        /// Team id at 258 and country at 259 follow clubLicenceOffset (255) and
        /// clubRequirementsOffset (256).
        /// </summary>
        private const uint clubTeamIdOffset = 258u;
        private const uint clubCountryOffset = 259u;
        private const uint speechCheckFunctionOffset = 801312u;
        private const uint speechCheckReleaseSiteOffset = 805243u;
        private const uint speechCheckReleaseFunctionOffset = 1812384u;
        private const uint clubSpeechOffset = 5184u;
        /// <summary>
        /// Motivation entries repeat every 12 bytes from 6298, while the level lies at 34.
        /// </summary>
        private const uint managerMotivationOffset = 6298u;
        private const uint managerMotivationStride = 12u;
        private const uint managerMotivationLevelOffset = 34u;
        private const uint clubRecordDataSlotOffset = 146u;
        /// <summary>
        /// Club data blocks repeat every 16912 bytes; clubRecordDataSlotOffset (146) names the
        /// field in a club record that goes with these blocks.
        /// </summary>
        private const uint clubDataOffset = 3763500u;
        private const uint clubDataStride = 16912u;
        private const uint planReferenceDayOffset = 4351598u;
        /// <summary>
        /// The trainer and manager plans lie 504 bytes apart both here (2608 and 3112) and in the
        /// plan data (5184 and 5688); the training-unit offsets do not share a common gap.
        /// </summary>
        private const uint clubTrainerPlanOffset = 2608u;
        private const uint clubManagerPlanOffset = 3112u;
        private const uint clubTrainingUnitsOffset = 3448u;
        private const uint clubManagerOffset = 135u;
        private const uint clubPlanDataOffset = 3751920u;
        private const uint clubPlanDataTrainerOffset = 5184u;
        private const uint clubPlanDataManagerOffset = 5688u;
        private const uint clubPlanDataUnitsOffset = 7976u;
        /// <summary>
        /// The record week at 8292 lies 2096 bytes further into its structure than this slot week
        /// at 6196, the same gap as between the two flag offsets.
        /// </summary>
        private const uint coachSlotWeekOffset = 6196u;
        private const uint coachRecordWeekOffset = 8292u;
        /// <summary>
        /// Extension list at 9096976 lies 14408 bytes after the negotiation list.
        /// </summary>
        private const uint negotiationListOffset = 9082568u;
        private const uint extensionListOffset = 9096976u;
        private const uint youthTalkListOffset = 4689456u;
        private const uint amateurTalkListOffset = 4681416u;
        private const uint testMatchTableOffset = 4377832u;
        private const uint friendlyPairListOffset = 3161464u;
        private const uint weeklyLimitFunctionOffset = 2311968u;
        /// <summary>
        /// Two limit sites, each with its own pattern (clubLimitPattern and clubLimitPattern2).
        /// </summary>
        private const uint clubLimitSiteOffset = 848095u;
        private const uint clubLimitSite2Offset = 1303895u;
        private const uint nationalTakeFunctionOffset = 1896928u;
        private const uint nationalLeaveFunctionOffset = 1897280u;
        private const uint nationalCandidatesFunctionOffset = 1897440u;
        /// <summary>
        /// Lies 5 bytes before jobOfferPresentCallSiteOffset (1990628 and 1990633).
        /// </summary>
        private const uint offerGenerateCallSiteOffset = 1990628u;
        private const uint offerGenerateFunctionOffset = 2257808u;
        /// <summary>
        /// Blocks repeat every 520 bytes. Inside one block the 54 candidate bytes end exactly where
        /// the chosen field starts at 54, and results follow at 72, 18 bytes later.
        /// </summary>
        private const uint nationalFriendlyBlockOffset = 4012712u;
        private const uint nationalFriendlyBlockStride = 520u;
        private const int nationalFriendlyCandidatesLength = 54;
        private const uint nationalFriendlyChosenOffset = 54u;
        private const uint nationalFriendlyResultsOffset = 72u;
        /// <summary>
        /// The coach pool holds up to 1000 entries and the goalkeeper-coach table up to 101; both
        /// use the 32-byte staff entry layout below.
        /// </summary>
        private const uint coachPoolTableOffset = 4718504u;
        private const uint goalkeeperCoachTableOffset = 8335848u;
        private const uint coachPoolGetterOffset = 1562149u;
        private const uint goalkeeperCoachGetterOffset = 1562245u;
        private const int coachPoolCapacity = 1000;
        private const int goalkeeperCoachCapacity = 101;
        /// <summary>
        /// Inside a 32-byte staff entry, competence, contract and salary sit 4 bytes apart at 4, 8
        /// and 12.
        /// </summary>
        private const uint staffEntryStride = 32u;
        private const uint staffCompetenceOffset = 4u;
        private const uint staffContractOffset = 8u;
        private const uint staffSalaryOffset = 12u;
        /// <summary>
        /// A byte, matching the type the MaxStaffCompetence getter returns, and distinct from the
        /// uint offsets around it.
        /// </summary>
        private const byte maxStaffCompetence = 15;
        /// <summary>
        /// Player-record fields: every offset from here to playerRecordCapsOffset is measured from
        /// the start of one 200-byte player record.
        /// </summary>
        private const uint playerRecordPositionOffset = 11u;
        private const uint playerRecordSkillsOffset = 14u;
        private const uint playerRecordPersonalityOffset = 18u;
        private const uint playerRecordCharacterOffset = 20u;
        private const uint playerRecordHealthOffset = 21u;
        private const uint playerRecordSkinColorOffset = 6u;
        private const uint playerRecordUnhappyOffset = 24u;
        private const uint playerRecordHomeCountryOffset = 128u;
        private const uint playerRecordHomeClubOffset = 130u;
        private const uint playerRecordSalaryOffset = 132u;
        private const uint playerRecordFormOffset = 30u;
        private const uint playerRecordJerseyOffset = 31u;
        private const uint playerRecordConditionOffset = 33u;
        private const uint playerRecordFreshnessOffset = 34u;
        private const uint playerRecordNationalityOffset = 37u;
        private const uint playerRecordGoalsBonusOffset = 136u;
        private const uint playerRecordTransferFeeOffset = 138u;
        private const uint playerRecordBuyPriceOffset = 140u;
        private const uint playerRecordContractEndYearOffset = 144u;
        private const uint playerRecordJoinYearOffset = 146u;
        /// <summary>
        /// Contract end year (144), join year (146) and contract details (148) are 2 bytes apart.
        /// </summary>
        private const uint playerRecordContractDetailsOffset = 148u;
        private const uint playerRecordCareerOffset = 172u;
        /// <summary>
        /// Injury start (42), injury end year (44) and injury (48) lie before vulnerable (50) and
        /// banned (52); the league-ban end sits far off at 190.
        /// </summary>
        private const uint playerRecordInjuryStartOffset = 42u;
        private const uint playerRecordInjuryEndYearOffset = 44u;
        private const uint playerRecordInjuryOffset = 48u;
        private const uint playerRecordVulnerableOffset = 50u;
        private const uint playerRecordBannedOffset = 52u;
        private const uint playerRecordLeagueBanOffset = 57u;
        private const uint playerRecordLeagueBanEndOffset = 190u;
        /// <summary>
        /// One byte after playerRecordCareerOffset (172 and 173).
        /// </summary>
        private const uint playerRecordInjuryClearedFlagOffset = 173u;
        /// <summary>
        /// Red cards at 55, yellow-red cards at 56 and league ban at 57 are consecutive bytes.
        /// </summary>
        private const uint playerRecordRedCardsOffset = 55u;
        private const uint playerRecordYellowRedCardsOffset = 56u;
        private const uint playerRecordGoalsOffset = 66u;
        private const uint playerRecordOwnGoalsOffset = 85u;
        /// <summary>
        /// Own goals, assists and joker goals take consecutive bytes 85 to 87.
        /// </summary>
        private const uint playerRecordAssistsOffset = 86u;
        private const uint playerRecordJokerGoalsOffset = 87u;
        /// <summary>
        /// Appearances, subbed in and subbed out take consecutive bytes 98 to 100.
        /// </summary>
        private const uint playerRecordAppearancesOffset = 98u;
        private const uint playerRecordSubbedInOffset = 99u;
        private const uint playerRecordSubbedOutOffset = 100u;
        private const uint playerRecordUpgradeGoalsOffset = 186u;
        private const uint playerRecordCapsOffset = 123u;
        /// <summary>
        /// 250 entries of 28 bytes start 8 bytes into the list, so the entries end 7008 bytes after
        /// this offset.
        /// </summary>
        private const uint transferListOffset = 9052800u;
        private const uint transferListEntriesOffset = 8u;
        private const uint transferListEntryStride = 28u;
        private const int transferListCapacity = 250;

        /// <summary>
        /// From here each getter returns one value from above; the private constants are fixed when
        /// this class is compiled, so changing a layout means changing the constant, not the
        /// getter.
        /// </summary>
        internal static uint NamePoolPointerOffset { get { return namePoolPointerOffset; } }
        internal static uint NamePoolEndPointerOffset { get { return namePoolEndPointerOffset; } }
        internal static uint NamePoolCountOffset { get { return namePoolCountOffset; } }
        internal static uint NamePoolTableOffset { get { return namePoolTableOffset; } }
        internal static int NamePoolCapacity { get { return namePoolCapacity; } }
        internal static int NamePoolTableCapacity { get { return namePoolTableCapacity; } }
        internal static uint PlayerRecordTableOffset { get { return playerRecordTableOffset; } }
        internal static uint PlayerRecordStride { get { return playerRecordStride; } }
        internal static uint PlayerRecordLevelOffset { get { return playerRecordLevelOffset; } }
        internal static uint PlayerRecordAgeOffset { get { return playerRecordAgeOffset; } }
        internal static uint AgeReferenceYearOffset { get { return ageReferenceYearOffset; } }
        internal static uint ActiveTrainerCountOffset { get { return activeTrainerCountOffset; } }
        internal static uint MitspielerOrderTableOffset { get { return mitspielerOrderTableOffset; } }
        internal static uint CoachSlotTableOffset { get { return coachSlotTableOffset; } }
        internal static uint CoachSlotStride { get { return coachSlotStride; } }
        /// <summary>
        /// Where the game's module starts: the offsets above count from here, as in the save game's
        /// blocks (SaveGameFile.ModuleBase).
        /// </summary>
        internal static uint RamBegin { get { return SaveGameFile.ModuleBase; } }
        internal static uint CoachRecordTableOffset { get { return coachRecordTableOffset; } }
        internal static uint CoachRecordStride { get { return coachRecordStride; } }
        internal static uint CoachCompetencyRecordOffset { get { return coachCompetencyRecordOffset; } }
        internal static uint CoachCompetencyRecordStride { get { return coachCompetencyRecordStride; } }
        internal static uint CoachImageRecordOffset { get { return coachImageRecordOffset; } }
        internal static uint CoachRecordNationalTeamOffset { get { return coachRecordNationalTeamOffset; } }
        internal static uint CoachRecordNationalSalaryOffset { get { return coachRecordNationalSalaryOffset; } }
        internal static uint CoachRecordNationalBonusOffset { get { return coachRecordNationalBonusOffset; } }
        internal static uint CoachRecordBetOffset { get { return coachRecordBetOffset; } }
        internal static uint CoachRecordBetStride { get { return coachRecordBetStride; } }
        internal static uint CoachBetChampionOffset { get { return coachBetChampionOffset; } }
        internal static uint CoachSlotLevelBlockOffset { get { return coachSlotLevelBlockOffset; } }
        internal static uint CoachRecordLevelBlockOffset { get { return coachRecordLevelBlockOffset; } }
        internal static uint CoachLevelBlockLength { get { return coachLevelBlockLength; } }
        internal static uint CoachSlotFlagsOffset { get { return coachSlotFlagsOffset; } }
        internal static uint CoachRecordFlagsOffset { get { return coachRecordFlagsOffset; } }
        internal static uint CoachFlagsLength { get { return coachFlagsLength; } }
        internal static uint CoachSlotSeriesOffset { get { return coachSlotSeriesOffset; } }
        internal static uint CoachSlotLastLevelChangeOffset { get { return coachSlotLastLevelChangeOffset; } }
        internal static uint CoachRecordSabotageOffset { get { return coachRecordSabotageOffset; } }
        internal static uint NaturalisationTableOffset { get { return naturalisationTableOffset; } }
        internal static uint NaturalisationTableStride { get { return naturalisationTableStride; } }
        internal static int NaturalisationEntries { get { return naturalisationEntries; } }
        /// <summary>
        /// Returns a literal 122 instead of naturalisationTableStride; it equals the stride only by
        /// value, and a change to that constant leaves this at 122.
        /// </summary>
        internal static int NaturalisationTableLength { get { return 122; } }
        internal static uint CoachAchievementsOffset { get { return coachAchievementsOffset; } }
        internal static uint CoachAchievementsStride { get { return coachAchievementsStride; } }
        internal static uint SeasonIndexOffset { get { return seasonIndexOffset; } }
        internal static uint CoachSlotNationalTeamOffset { get { return coachSlotNationalTeamOffset; } }
        internal static uint NationalCoachTableOffset { get { return nationalCoachTableOffset; } }
        internal static uint NationalCoachEntryStride { get { return nationalCoachEntryStride; } }
        internal static uint NationalTeamRecordTableOffset { get { return nationalTeamRecordTableOffset; } }
        internal static uint NationalTeamCoachPostOffset { get { return nationalTeamCoachPostOffset; } }
        internal static ushort NationalTeamClubId { get { return nationalTeamClubId; } }
        internal static int NationalTeamSquadCapacity { get { return nationalTeamSquadCapacity; } }
        internal static int PlayerRecordCapacity { get { return playerRecordCapacity; } }
        internal static uint StartYearOffset { get { return startYearOffset; } }
        internal static uint DayCounterOffset { get { return dayCounterOffset; } }
        internal static uint DaysPerYearOffset { get { return daysPerYearOffset; } }
        internal static uint CalendarTableOffset { get { return calendarTableOffset; } }
        internal static uint GlobalCounterOffset { get { return globalCounterOffset; } }
        internal static uint LeagueSystemByCountryOffset { get { return leagueSystemByCountryOffset; } }
        internal static uint LeagueRangeTableOffset { get { return leagueRangeTableOffset; } }
        internal static uint LeagueTableOffset { get { return leagueTableOffset; } }
        internal static uint LeagueStride { get { return leagueStride; } }
        internal static uint LeagueClubIdsOffset { get { return leagueClubIdsOffset; } }
        internal static uint BonusCountryCountOffset { get { return bonusCountryCountOffset; } }
        internal static uint BonusCountryListOffset { get { return bonusCountryListOffset; } }
        internal static uint LeagueMatchdaysOffset { get { return leagueMatchdaysOffset; } }
        internal static uint LeagueCountryOffset { get { return leagueCountryOffset; } }
        internal static uint LeaguePlayedOffset { get { return leaguePlayedOffset; } }
        internal static uint LeagueGridOffset { get { return leagueGridOffset; } }
        internal static int LeagueMaxClubs { get { return leagueMaxClubs; } }
        internal static int LeagueCount { get { return leagueCount; } }
        internal static uint MainCountryOffset { get { return mainCountryOffset; } }
        internal static uint HalfWeekOffset { get { return halfWeekOffset; } }
        internal static short HalfWeekCupDraw { get { return halfWeekCupDraw; } }
        internal static short HalfWeekSeasonEnd { get { return halfWeekSeasonEnd; } }
        internal static uint EuropeanClubCountOffset { get { return europeanClubCountOffset; } }
        internal static uint EuropeanFirstClubOffset { get { return europeanFirstClubOffset; } }
        internal static uint EuropeanClubBaseOffset { get { return europeanClubBaseOffset; } }
        internal static uint EuropeanClubStride { get { return europeanClubStride; } }
        internal static uint EuropeanClubCountryOffset { get { return europeanClubCountryOffset; } }
        internal static uint CupChampionOffset { get { return cupChampionOffset; } }
        internal static uint CupWinnerOffset { get { return cupWinnerOffset; } }
        internal static uint CupRunnerUpOffset { get { return cupRunnerUpOffset; } }
        internal static uint CupFurtherTeamsOffset { get { return cupFurtherTeamsOffset; } }
        /// <summary>
        /// Returns the stored array typed as IEnumerable, without the Clone the array getters use;
        /// it yields the six offset and number pairs in their declared order.
        /// </summary>
        internal static IEnumerable<KeyValuePair<uint, int>> CupPotLists { get { return cupPotLists; } }
        internal static uint UiCupPairingsOffset { get { return uiCupPairingsOffset; } }
        internal static int UiCupPairings { get { return uiCupPairings; } }
        internal static uint CupPairingStride { get { return cupPairingStride; } }
        internal static uint JobOfferPresentCallSiteOffset { get { return jobOfferPresentCallSiteOffset; } }
        internal static uint JobOfferPresentFunctionOffset { get { return jobOfferPresentFunctionOffset; } }
        internal static uint JobOfferAddFunctionOffset { get { return jobOfferAddFunctionOffset; } }
        internal static uint JobOfferListOffset { get { return jobOfferListOffset; } }
        internal static uint InterviewEngineOffset { get { return interviewEngineOffset; } }
        internal static uint InterviewContextOffset { get { return interviewContextOffset; } }
        internal static uint InterviewApplyCallSiteOffset { get { return interviewApplyCallSiteOffset; } }
        internal static uint InterviewApplyFunctionOffset { get { return interviewApplyFunctionOffset; } }
        /// <summary>
        /// Clone gives each caller a new byte array with the same contents, so writing into the
        /// result leaves interviewApplyPattern unchanged for later callers.
        /// </summary>
        internal static byte[] InterviewApplyPattern { get { return (byte[])interviewApplyPattern.Clone(); } }
        internal static uint InterviewMoraleCallSiteOffset { get { return interviewMoraleCallSiteOffset; } }
        internal static uint InterviewMoraleFunctionOffset { get { return interviewMoraleFunctionOffset; } }
        internal static uint ClubOtherCostsOffset { get { return clubOtherCostsOffset; } }
        internal static byte[] InterviewMoralePattern { get { return (byte[])interviewMoralePattern.Clone(); } }
        internal static byte[] InterviewMoraleCallLeadPattern { get { return (byte[])interviewMoraleCallLeadPattern.Clone(); } }
        internal static byte[] InterviewMoraleCallTrailPattern { get { return (byte[])interviewMoraleCallTrailPattern.Clone(); } }
        internal static uint GoalLimitSiteOffset { get { return goalLimitSiteOffset; } }
        internal static uint GoalHomeBrakeSiteOffset { get { return goalHomeBrakeSiteOffset; } }
        internal static uint GoalAwayBrakeSiteOffset { get { return goalAwayBrakeSiteOffset; } }
        internal static byte[] GoalLimitPattern { get { return (byte[])goalLimitPattern.Clone(); } }
        internal static byte[] GoalHomeBrakePattern { get { return (byte[])goalHomeBrakePattern.Clone(); } }
        internal static byte[] GoalAwayBrakePattern { get { return (byte[])goalAwayBrakePattern.Clone(); } }
        internal static uint MatchInitFunctionOffset { get { return matchInitFunctionOffset; } }
        /// <summary>
        /// Same copy rule as the byte patterns: each read allocates a new two-element array.
        /// </summary>
        internal static uint[] MatchInitCallSiteOffsets { get { return (uint[])matchInitCallSiteOffsets.Clone(); } }
        internal static uint MatchTeamFactorOffset { get { return matchTeamFactorOffset; } }
        internal static uint ClubHumanOffset { get { return clubHumanOffset; } }
        internal static byte[] MatchInitPattern { get { return (byte[])matchInitPattern.Clone(); } }
        internal static byte[] MatchInitCallTrailPattern { get { return (byte[])matchInitCallTrailPattern.Clone(); } }
        internal static uint SpeechTableOffset { get { return speechTableOffset; } }
        internal static uint SpeechListCallSiteOffset { get { return speechListCallSiteOffset; } }
        internal static uint SpeechListFunctionOffset { get { return speechListFunctionOffset; } }
        internal static uint SpeechDialogClubOffset { get { return speechDialogClubOffset; } }
        internal static uint ClubSpeechUsesOffset { get { return clubSpeechUsesOffset; } }
        internal static uint ClubTeamIdOffset { get { return clubTeamIdOffset; } }
        internal static uint ClubCountryOffset { get { return clubCountryOffset; } }
        internal static uint SpeechCheckFunctionOffset { get { return speechCheckFunctionOffset; } }
        internal static uint SpeechCheckReleaseSiteOffset { get { return speechCheckReleaseSiteOffset; } }
        internal static uint SpeechCheckReleaseFunctionOffset { get { return speechCheckReleaseFunctionOffset; } }
        internal static uint ClubSpeechOffset { get { return clubSpeechOffset; } }
        internal static uint ManagerMotivationOffset { get { return managerMotivationOffset; } }
        internal static uint ManagerMotivationStride { get { return managerMotivationStride; } }
        internal static uint ManagerMotivationLevelOffset { get { return managerMotivationLevelOffset; } }
        internal static uint ClubRecordDataSlotOffset { get { return clubRecordDataSlotOffset; } }
        internal static uint ClubDataOffset { get { return clubDataOffset; } }
        internal static uint ClubDataStride { get { return clubDataStride; } }
        internal static uint PlanReferenceDayOffset { get { return planReferenceDayOffset; } }
        internal static uint ClubTrainerPlanOffset { get { return clubTrainerPlanOffset; } }
        internal static uint ClubManagerPlanOffset { get { return clubManagerPlanOffset; } }
        internal static uint ClubTrainingUnitsOffset { get { return clubTrainingUnitsOffset; } }
        internal static uint ClubManagerOffset { get { return clubManagerOffset; } }
        internal static uint ClubPlanDataOffset { get { return clubPlanDataOffset; } }
        internal static uint ClubPlanDataTrainerOffset { get { return clubPlanDataTrainerOffset; } }
        internal static uint ClubPlanDataManagerOffset { get { return clubPlanDataManagerOffset; } }
        internal static uint ClubPlanDataUnitsOffset { get { return clubPlanDataUnitsOffset; } }
        internal static uint CoachSlotWeekOffset { get { return coachSlotWeekOffset; } }
        internal static uint CoachRecordWeekOffset { get { return coachRecordWeekOffset; } }
        internal static uint NegotiationListOffset { get { return negotiationListOffset; } }
        internal static uint ExtensionListOffset { get { return extensionListOffset; } }
        internal static uint YouthTalkListOffset { get { return youthTalkListOffset; } }
        internal static uint AmateurTalkListOffset { get { return amateurTalkListOffset; } }
        internal static uint TestMatchTableOffset { get { return testMatchTableOffset; } }
        internal static uint FriendlyPairListOffset { get { return friendlyPairListOffset; } }
        internal static uint WeeklyLimitFunctionOffset { get { return weeklyLimitFunctionOffset; } }
        internal static byte[] WeeklyLimitPattern { get { return (byte[])weeklyLimitPattern.Clone(); } }
        internal static byte[] WeeklyLimitEntry { get { return (byte[])weeklyLimitEntry.Clone(); } }
        internal static uint ClubLimitSiteOffset { get { return clubLimitSiteOffset; } }
        internal static uint ClubLimitSite2Offset { get { return clubLimitSite2Offset; } }
        internal static byte[] ClubLimitPattern { get { return (byte[])clubLimitPattern.Clone(); } }
        internal static byte[] ClubLimitPattern2 { get { return (byte[])clubLimitPattern2.Clone(); } }
        internal static byte[] SpeechListCallLeadPattern { get { return (byte[])speechListCallLeadPattern.Clone(); } }
        internal static byte[] SpeechListCallTrailPattern { get { return (byte[])speechListCallTrailPattern.Clone(); } }
        internal static byte[] SpeechCheckPattern { get { return (byte[])speechCheckPattern.Clone(); } }
        internal static byte[] SpeechCheckPatternTrail { get { return (byte[])speechCheckPatternTrail.Clone(); } }
        internal static byte[] SpeechCheckReleaseLeadPattern { get { return (byte[])speechCheckReleaseLeadPattern.Clone(); } }
        internal static byte[] SpeechCheckReleaseTrailPattern { get { return (byte[])speechCheckReleaseTrailPattern.Clone(); } }
        internal static uint[] TransferMarketCallSiteOffsets { get { return (uint[])transferMarketCallSiteOffsets.Clone(); } }
        internal static uint TransferMarketFunctionOffset { get { return transferMarketFunctionOffset; } }
        internal static uint TransferDeadlineCallSiteOffset { get { return transferDeadlineCallSiteOffset; } }
        internal static uint TransferDeadlineFunctionOffset { get { return transferDeadlineFunctionOffset; } }
        internal static uint TransferFetchPlayerOffset { get { return transferFetchPlayerOffset; } }
        internal static uint TransferReleasePlayerOffset { get { return transferReleasePlayerOffset; } }
        internal static uint TransferFetchClubOffset { get { return transferFetchClubOffset; } }
        internal static uint TransferReleaseClubOffset { get { return transferReleaseClubOffset; } }
        internal static uint TransferBuildContractOffset { get { return transferBuildContractOffset; } }
        internal static uint TransferMoveOffset { get { return transferMoveOffset; } }
        internal static uint TransferLoanOffset { get { return transferLoanOffset; } }
        internal static uint MoneyFactorOffset { get { return moneyFactorOffset; } }
        internal static uint ClubSquadOffset { get { return clubSquadOffset; } }
        internal static uint ClubSquadCountOffset { get { return clubSquadCountOffset; } }
        internal static int ClubSquadCapacity { get { return clubSquadCapacity; } }
        internal static uint ClubRecordTableOffset { get { return clubRecordTableOffset; } }
        internal static uint ClubRecordStride { get { return clubRecordStride; } }
        internal static uint ClubRecordSeasonGoalOffset { get { return clubRecordSeasonGoalOffset; } }
        internal static uint ClubSeasonGoalOffset { get { return clubSeasonGoalOffset; } }
        internal static uint ClubRecordListedOffset { get { return clubRecordListedOffset; } }
        internal static uint ClubListedOffset { get { return clubListedOffset; } }
        internal static uint ClubSeasonTicketDiscountOffset { get { return clubSeasonTicketDiscountOffset; } }
        internal static uint ClubSeasonTicketQuotaOffset { get { return clubSeasonTicketQuotaOffset; } }
        internal static uint ClubStandingPriceOffset { get { return clubStandingPriceOffset; } }
        internal static uint ClubSeatPriceOffset { get { return clubSeatPriceOffset; } }
        internal static uint ClubSecurityOffset { get { return clubSecurityOffset; } }
        internal static uint ClubPlannedLawFirmOffset { get { return clubPlannedLawFirmOffset; } }
        internal static uint ClubPlannedStatisticsOffset { get { return clubPlannedStatisticsOffset; } }
        internal static uint ClubPlannedComputerOffset { get { return clubPlannedComputerOffset; } }
        internal static uint ClubLawFirmOffset { get { return clubLawFirmOffset; } }
        internal static uint ClubStatisticsOffset { get { return clubStatisticsOffset; } }
        internal static uint ClubComputerOffset { get { return clubComputerOffset; } }
        internal static uint ClubSlushFundOffset { get { return clubSlushFundOffset; } }
        internal static uint ClubSlushFundRateOffset { get { return clubSlushFundRateOffset; } }
        internal static uint ClubLoansOffset { get { return clubLoansOffset; } }
        internal static uint ClubLoanStride { get { return clubLoanStride; } }
        internal static int ClubLoanSlots { get { return clubLoanSlots; } }
        internal static uint ClubInvestmentsOffset { get { return clubInvestmentsOffset; } }
        internal static uint ClubInvestmentStride { get { return clubInvestmentStride; } }
        internal static int ClubInvestmentSlots { get { return clubInvestmentSlots; } }
        internal static uint InterestOverLimitOffset { get { return interestOverLimitOffset; } }
        internal static uint InterestDepositOffset { get { return interestDepositOffset; } }
        internal static uint InterestOverdraftOffset { get { return interestOverdraftOffset; } }
        internal static uint InterestLoanOffset { get { return interestLoanOffset; } }
        internal static uint InterestCallMoneyOffset { get { return interestCallMoneyOffset; } }
        internal static uint InvestmentIndexOffset { get { return investmentIndexOffset; } }
        internal static uint CorporationTaxOffset { get { return corporationTaxOffset; } }
        internal static uint DayOfMonthOffset { get { return dayOfMonthOffset; } }
        internal static uint MonthOffset { get { return monthOffset; } }
        internal static uint ClubLegalCostsOffset { get { return clubLegalCostsOffset; } }
        internal static uint ClubOverdraftLimitOffset { get { return clubOverdraftLimitOffset; } }
        internal static uint ClubPublicImageOffset { get { return clubPublicImageOffset; } }
        internal static uint ClubLicenceOffset { get { return clubLicenceOffset; } }
        internal static uint ClubRequirementsOffset { get { return clubRequirementsOffset; } }
        internal static uint ClubDebtLimitOffset { get { return clubDebtLimitOffset; } }
        internal static uint ClubSpectatorLimitOffset { get { return clubSpectatorLimitOffset; } }
        internal static uint ClubSalaryLimitOffset { get { return clubSalaryLimitOffset; } }
        internal static uint ClubTransferLimitOffset { get { return clubTransferLimitOffset; } }
        internal static uint ClubBriberyOffset { get { return clubBriberyOffset; } }
        internal static uint ClubShortCampOffset { get { return clubShortCampOffset; } }
        internal static uint ClubSponsorRequestsOffset { get { return clubSponsorRequestsOffset; } }
        internal static uint ClubScoutSpendingOffset { get { return clubScoutSpendingOffset; } }
        internal static uint MatchTableOffset { get { return matchTableOffset; } }
        internal static uint MatchStride { get { return matchStride; } }
        internal static uint MatchClockOffset { get { return matchClockOffset; } }
        internal static uint ClubLineUpOffset { get { return clubLineUpOffset; } }
        internal static uint ClubBenchOffset { get { return clubBenchOffset; } }
        internal static uint PlayerMatchFlagsOffset { get { return playerMatchFlagsOffset; } }
        internal static uint ClubRecordStockOffset { get { return clubRecordStockOffset; } }
        internal static uint LawFirmFeeTableOffset { get { return lawFirmFeeTableOffset; } }
        internal static uint DepartmentCostTableOffset { get { return departmentCostTableOffset; } }
        internal static uint ClubRecordShortNameOffset { get { return clubRecordShortNameOffset; } }
        internal static uint ClubRecordChantOffset { get { return clubRecordChantOffset; } }
        internal static uint ClubRecordFanNameOffset { get { return clubRecordFanNameOffset; } }

        /// <summary>
        /// Looks up the offset for one of the twelve keys in clubRecordMirrorOffsets; any other
        /// AddressKey makes the Dictionary indexer throw KeyNotFoundException.
        /// </summary>
        internal static uint ClubRecordMirrorOffset(ClubEnums.AddressKey key)
        {
            return clubRecordMirrorOffsets[key];
        }
        /// <summary>
        /// Exposes the dictionary's key collection, the twelve keys for which
        /// ClubRecordMirrorOffset succeeds.
        /// </summary>
        internal static IEnumerable<ClubEnums.AddressKey> ClubRecordMirrorKeys
        {
            get
            {
                return clubRecordMirrorOffsets.Keys;
            }
        }

        internal static uint ClubCacheTableOffset { get { return clubCacheTableOffset; } }
        internal static uint ClubCacheStride { get { return clubCacheStride; } }
        internal static int ClubCacheSlots { get { return clubCacheSlots; } }
        internal static uint ClubCachePointerOffset { get { return clubCachePointerOffset; } }
        internal static uint ClubCachePartsOffset { get { return clubCachePartsOffset; } }
        internal static uint LeagueBaseTableOffset { get { return leagueBaseTableOffset; } }
        internal static uint LeagueClubCountTableOffset { get { return leagueClubCountTableOffset; } }
        /// <summary>
        /// Returns a literal 295, one more than clubCount (294), which only AllClubInitialOffset
        /// uses; the two are independent.
        /// </summary>
        internal static int ClubRecordCount { get { return 295; } }
        internal static uint ClubRecordSquadCountOffset { get { return clubRecordSquadCountOffset; } }
        internal static uint ClubRecordSquadOffset { get { return clubRecordSquadOffset; } }
        internal static uint ClubRecordAmateurCountOffset { get { return clubRecordAmateurCountOffset; } }
        internal static uint ClubRecordAmateursOffset { get { return clubRecordAmateursOffset; } }
        internal static uint ClubRecordIdOffset { get { return clubRecordIdOffset; } }
        internal static uint ClubRecordCountryOffset { get { return clubRecordCountryOffset; } }
        internal static uint ClubAmateurCountOffset { get { return clubAmateurCountOffset; } }
        internal static uint ClubAmateursOffset { get { return clubAmateursOffset; } }
        internal static int ClubAmateurCapacity { get { return clubAmateurCapacity; } }
        internal static uint YouthTableOffset { get { return youthTableOffset; } }
        internal static uint YouthStride { get { return youthStride; } }
        /// <summary>
        /// Three offsets, 8 bytes apart (4, 12, 20), each copied anew on every read.
        /// </summary>
        internal static uint[] YouthIdOffsets { get { return (uint[])youthIdOffsets.Clone(); } }
        /// <summary>
        /// Holds three values, 4, 4 and 3, adding up to 11, and returns a copy like the other array
        /// getters.
        /// </summary>
        internal static int[] YouthCapacities { get { return (int[])youthCapacities.Clone(); } }
        internal static uint PlayerCacheTableOffset { get { return playerCacheTableOffset; } }
        internal static uint PlayerCacheStride { get { return playerCacheStride; } }
        internal static int PlayerCacheSlots { get { return playerCacheSlots; } }
        internal static uint PlayerCacheCopyOffset { get { return playerCacheCopyOffset; } }
        internal static uint FixedAddressSearchWindow { get { return fixedAddressSearchWindow; } }
        internal static byte[] LeagueBasePattern { get { return (byte[])leagueBasePattern.Clone(); } }
        internal static byte[] LeagueRangePattern { get { return (byte[])leagueRangePattern.Clone(); } }
        internal static byte[] JobOfferAddPattern { get { return (byte[])jobOfferAddPattern.Clone(); } }
        internal static uint NationalTakeFunctionOffset { get { return nationalTakeFunctionOffset; } }
        internal static uint NationalLeaveFunctionOffset { get { return nationalLeaveFunctionOffset; } }
        internal static uint NationalCandidatesFunctionOffset { get { return nationalCandidatesFunctionOffset; } }
        internal static uint OfferGenerateCallSiteOffset { get { return offerGenerateCallSiteOffset; } }
        internal static uint OfferGenerateFunctionOffset { get { return offerGenerateFunctionOffset; } }
        internal static uint NationalFriendlyBlockOffset { get { return nationalFriendlyBlockOffset; } }
        internal static uint NationalFriendlyBlockStride { get { return nationalFriendlyBlockStride; } }
        internal static int NationalFriendlyCandidatesLength { get { return nationalFriendlyCandidatesLength; } }
        internal static uint NationalFriendlyChosenOffset { get { return nationalFriendlyChosenOffset; } }
        internal static uint NationalFriendlyResultsOffset { get { return nationalFriendlyResultsOffset; } }
        internal static byte[] NationalTakePattern { get { return (byte[])nationalTakePattern.Clone(); } }
        internal static byte[] NationalLeavePatternHead { get { return (byte[])nationalLeavePatternHead.Clone(); } }
        internal static byte[] NationalCandidatesPattern { get { return (byte[])nationalCandidatesPattern.Clone(); } }
        internal static uint CoachPoolTableOffset { get { return coachPoolTableOffset; } }
        internal static uint GoalkeeperCoachTableOffset { get { return goalkeeperCoachTableOffset; } }
        internal static uint CoachPoolGetterOffset { get { return coachPoolGetterOffset; } }
        internal static uint GoalkeeperCoachGetterOffset { get { return goalkeeperCoachGetterOffset; } }
        internal static int CoachPoolCapacity { get { return coachPoolCapacity; } }
        internal static int GoalkeeperCoachCapacity { get { return goalkeeperCoachCapacity; } }
        internal static uint StaffEntryStride { get { return staffEntryStride; } }
        internal static uint StaffCompetenceOffset { get { return staffCompetenceOffset; } }
        internal static uint StaffContractOffset { get { return staffContractOffset; } }
        internal static uint StaffSalaryOffset { get { return staffSalaryOffset; } }
        internal static byte MaxStaffCompetence { get { return maxStaffCompetence; } }
        internal static byte[] StaffGetterPattern { get { return (byte[])staffGetterPattern.Clone(); } }
        internal static byte[] JobOfferPresentPattern { get { return (byte[])jobOfferPresentPattern.Clone(); } }
        internal static byte[] JobOfferCallTrailPattern { get { return (byte[])jobOfferCallTrailPattern.Clone(); } }
        internal static byte[] TransferFetchPlayerPattern { get { return (byte[])transferFetchPlayerPattern.Clone(); } }
        internal static byte[] TransferReleasePlayerPattern { get { return (byte[])transferReleasePlayerPattern.Clone(); } }
        internal static byte[] TransferFetchClubPattern { get { return (byte[])transferFetchClubPattern.Clone(); } }
        internal static byte[] TransferReleaseClubPattern { get { return (byte[])transferReleaseClubPattern.Clone(); } }
        internal static byte[] TransferBuildContractPattern { get { return (byte[])transferBuildContractPattern.Clone(); } }
        internal static byte[] TransferLoanPattern { get { return (byte[])transferLoanPattern.Clone(); } }
        internal static byte[] TransferDeadlinePatternHead { get { return (byte[])transferDeadlinePatternHead.Clone(); } }
        internal static byte[] TransferDeadlinePatternTail { get { return (byte[])transferDeadlinePatternTail.Clone(); } }
        internal static byte[] TransferMarketPatternHead { get { return (byte[])transferMarketPatternHead.Clone(); } }
        internal static byte[] TransferMarketPatternTail { get { return (byte[])transferMarketPatternTail.Clone(); } }
        internal static byte[] TransferMarketCallLeadPattern { get { return (byte[])transferMarketCallLeadPattern.Clone(); } }
        internal static byte[] TransferMarketCallTrailTail { get { return (byte[])transferMarketCallTrailTail.Clone(); } }
        internal static byte[] TransferDeadlineCallLeadPattern { get { return (byte[])transferDeadlineCallLeadPattern.Clone(); } }
        internal static byte[] TransferDeadlineCallTrailPattern { get { return (byte[])transferDeadlineCallTrailPattern.Clone(); } }
        internal static uint PlayerRecordPositionOffset { get { return playerRecordPositionOffset; } }
        internal static uint PlayerRecordSkillsOffset { get { return playerRecordSkillsOffset; } }
        internal static uint PlayerRecordPersonalityOffset { get { return playerRecordPersonalityOffset; } }
        internal static uint PlayerRecordCharacterOffset { get { return playerRecordCharacterOffset; } }
        internal static uint PlayerRecordHealthOffset { get { return playerRecordHealthOffset; } }
        internal static uint PlayerRecordSkinColorOffset { get { return playerRecordSkinColorOffset; } }
        internal static uint PlayerRecordUnhappyOffset { get { return playerRecordUnhappyOffset; } }
        internal static uint PlayerRecordHomeCountryOffset { get { return playerRecordHomeCountryOffset; } }
        internal static uint PlayerRecordHomeClubOffset { get { return playerRecordHomeClubOffset; } }
        internal static uint PlayerRecordSalaryOffset { get { return playerRecordSalaryOffset; } }
        internal static uint PlayerRecordFormOffset { get { return playerRecordFormOffset; } }
        internal static uint PlayerRecordJerseyOffset { get { return playerRecordJerseyOffset; } }
        internal static uint PlayerRecordConditionOffset { get { return playerRecordConditionOffset; } }
        internal static uint PlayerRecordFreshnessOffset { get { return playerRecordFreshnessOffset; } }
        internal static uint PlayerRecordNationalityOffset { get { return playerRecordNationalityOffset; } }
        internal static uint PlayerRecordGoalsBonusOffset { get { return playerRecordGoalsBonusOffset; } }
        internal static uint PlayerRecordTransferFeeOffset { get { return playerRecordTransferFeeOffset; } }
        internal static uint PlayerRecordBuyPriceOffset { get { return playerRecordBuyPriceOffset; } }
        internal static uint PlayerRecordContractEndYearOffset { get { return playerRecordContractEndYearOffset; } }
        internal static uint PlayerRecordContractDetailsOffset { get { return playerRecordContractDetailsOffset; } }
        internal static uint PlayerRecordCareerOffset { get { return playerRecordCareerOffset; } }
        internal static uint PlayerRecordInjuryStartOffset { get { return playerRecordInjuryStartOffset; } }
        internal static uint PlayerRecordInjuryEndYearOffset { get { return playerRecordInjuryEndYearOffset; } }
        internal static uint PlayerRecordInjuryOffset { get { return playerRecordInjuryOffset; } }
        internal static uint PlayerRecordVulnerableOffset { get { return playerRecordVulnerableOffset; } }
        internal static uint PlayerRecordBannedOffset { get { return playerRecordBannedOffset; } }
        internal static uint PlayerRecordLeagueBanOffset { get { return playerRecordLeagueBanOffset; } }
        internal static uint PlayerRecordLeagueBanEndOffset { get { return playerRecordLeagueBanEndOffset; } }
        internal static uint PlayerRecordInjuryClearedFlagOffset { get { return playerRecordInjuryClearedFlagOffset; } }
        internal static uint PlayerRecordRedCardsOffset { get { return playerRecordRedCardsOffset; } }
        internal static uint PlayerRecordYellowRedCardsOffset { get { return playerRecordYellowRedCardsOffset; } }
        internal static uint PlayerRecordGoalsOffset { get { return playerRecordGoalsOffset; } }
        internal static uint PlayerRecordOwnGoalsOffset { get { return playerRecordOwnGoalsOffset; } }
        internal static uint PlayerRecordAssistsOffset { get { return playerRecordAssistsOffset; } }
        internal static uint PlayerRecordJokerGoalsOffset { get { return playerRecordJokerGoalsOffset; } }
        internal static uint PlayerRecordAppearancesOffset { get { return playerRecordAppearancesOffset; } }
        internal static uint PlayerRecordSubbedInOffset { get { return playerRecordSubbedInOffset; } }
        internal static uint PlayerRecordSubbedOutOffset { get { return playerRecordSubbedOutOffset; } }
        internal static uint PlayerRecordUpgradeGoalsOffset { get { return playerRecordUpgradeGoalsOffset; } }
        internal static uint PlayerRecordCapsOffset { get { return playerRecordCapsOffset; } }
        internal static uint TransferListOffset { get { return transferListOffset; } }
        internal static uint TransferListEntriesOffset { get { return transferListEntriesOffset; } }
        internal static uint TransferListEntryStride { get { return transferListEntryStride; } }
        internal static int TransferListCapacity { get { return transferListCapacity; } }
        /// <summary>
        /// Parses gogOffset in base 16 on every call, so this returns 12608; the string itself
        /// stays in use for the address arrays at the end.
        /// </summary>
        internal static uint GogOffset { get { return Convert.ToUInt32(gogOffset, 16); } }
        internal static bool IsDebug { get { return debug; } }
        /// <summary>
        /// Unlike GogOffset, these four getters return the hex strings unparsed; converting them is
        /// left to the caller.
        /// </summary>
        internal static string PlayerOffset { get { return playerOffset; } }
        internal static string ClubOffset { get { return clubOffset; } }
        internal static string AllTraineeOffset { get { return allTraineeOffset; } }
        internal static string NonPlayableOffset { get { return nonPlayableOffset; } }

        /// <summary>
        /// Backs IsDebug and starts as false.
        /// </summary>
        private static bool debug = false;

        /// <summary>
        /// Six pairs of an offset and a number, all inside the cup area between 3148448 and
        /// 3157784; the numbers are 40, 24, 32, 20, 120 and 60.
        /// </summary>
        private static readonly KeyValuePair<uint, int>[] cupPotLists = new KeyValuePair<uint, int>[]{
            new KeyValuePair<uint, int>(3148448u, 40),
            new KeyValuePair<uint, int>(3148616u, 24),
            new KeyValuePair<uint, int>(3148712u, 32),
            new KeyValuePair<uint, int>(3148840u, 20),
            new KeyValuePair<uint, int>(3148920u, 120),
            new KeyValuePair<uint, int>(3157784u, 60)
        };
        /// <summary>
        /// Two call sites for the one function at transferMarketFunctionOffset, returned as a copy
        /// by TransferMarketCallSiteOffsets.
        /// </summary>
        private static readonly uint[] transferMarketCallSiteOffsets = new uint[]{ 1636580u, 1638402u };
        /// <summary>
        /// Twelve keys, each with a byte offset inside a club record; MapX at 1794 and MapY at 1796
        /// sit 2 bytes apart, and Town at 1289 lies far from the rest, which stay between 224 and
        /// 247.
        /// </summary>
        private static readonly Dictionary<ClubEnums.AddressKey, uint> clubRecordMirrorOffsets = new Dictionary<ClubEnums.AddressKey, uint>{
            {ClubEnums.AddressKey.Jersey, 224},
            {ClubEnums.AddressKey.FanTurnout, 230},
            {ClubEnums.AddressKey.FanType, 231},
            {ClubEnums.AddressKey.Article, 234},
            {ClubEnums.AddressKey.FanFriendship, 235},
            {ClubEnums.AddressKey.ArchRival, 236},
            {ClubEnums.AddressKey.Board, 237},
            {ClubEnums.AddressKey.Preposition, 240},
            {ClubEnums.AddressKey.Town, 1289},
            {ClubEnums.AddressKey.MapX, 1794},
            {ClubEnums.AddressKey.MapY, 1796},
            {ClubEnums.AddressKey.Association, 247}
        };
        /// <summary>
        /// Parallel to youthCapacities: both hold three entries.
        /// </summary>
        private static readonly uint[] youthIdOffsets = new uint[]{ 4u, 12u, 20u };
        private static readonly int[] youthCapacities = new int[]{ 4, 4, 3 };
        /// <summary>
        /// Both league patterns are 12 bytes long and are handed out as copies by LeagueBasePattern
        /// and LeagueRangePattern.
        /// </summary>
        private static readonly byte[] leagueBasePattern = new byte[]{ 0, 0, 124, 0, 199, 0, 245, 0, 13, 1, 39, 1 };
        private static readonly byte[] leagueRangePattern = new byte[]{ 0, 0, 6, 0, 9, 0, 11, 0, 12, 0, 13, 0 };
        private static readonly byte[] jobOfferAddPattern = new byte[]{ 139, 68, 36, 4, 102, 61, 1, 0, 124, 88, 102, 61, 4, 0, 127, 82, 72, 15, 191, 192 };
        private static readonly byte[] jobOfferPresentPattern = new byte[]{ 129, 236, 116, 1, 0, 0, 51, 192, 83, 137, 68, 36, 24, 85, 137, 68, 36, 32, 86, 137 };
        private static readonly byte[] jobOfferCallTrailPattern = new byte[]{ 106, 2, 199, 68, 36, 20, 2, 0, 0, 0 };
        private static readonly byte[] interviewApplyPattern = new byte[]{ 83, 85, 86, 139, 116, 36, 16, 87, 102, 139, 70, 116, 80, 232 };
        private static readonly byte[] interviewMoralePattern = new byte[]{ 139, 76, 36, 4, 139, 68, 36, 8, 102, 15, 182, 145, 156, 0, 0, 0, 3, 194, 102, 61, 200, 0 };
        private static readonly byte[] interviewMoraleCallLeadPattern = new byte[]{ 139, 76, 36, 80, 139, 84, 36, 92, 81, 82 };
        private static readonly byte[] interviewMoraleCallTrailPattern = new byte[]{ 131, 196, 8, 95, 94, 131, 196, 64, 195 };
        /// <summary>
        /// These three fields take whatever arrays GoalLimitBytes supplies when this class is
        /// initialized; the getters then clone them on each read.
        /// </summary>
        private static readonly byte[] goalLimitPattern = GoalLimitBytes.LimitPattern;
        private static readonly byte[] goalHomeBrakePattern = GoalLimitBytes.HomeBrakePattern;
        private static readonly byte[] goalAwayBrakePattern = GoalLimitBytes.AwayBrakePattern;
        /// <summary>
        /// Two call sites that go with matchInitFunctionOffset, returned as a copy by
        /// MatchInitCallSiteOffsets.
        /// </summary>
        private static readonly uint[] matchInitCallSiteOffsets = new uint[]{ 2033711u, 2038267u };
        private static readonly byte[] matchInitPattern = new byte[]{ 129, 236, 164, 0, 0, 0, 102, 51, 192, 83, 85, 86, 139, 180, 36, 180, 0, 0, 0, 139, 172, 36, 188, 0, 0, 0, 87, 102, 59, 70, 36 };
        private static readonly byte[] matchInitCallTrailPattern = new byte[]{ 131, 196, 12 };
        private static readonly byte[] weeklyLimitPattern = new byte[]{ 51, 210, 102, 57, 19, 137, 84, 36, 4, 137, 84, 36, 8, 126, 112, 87, 86, 85 };
        private static readonly byte[] weeklyLimitEntry = new byte[]{ 131, 236, 8, 83, 139, 217 };
        private static readonly byte[] clubLimitPattern = new byte[]{ 15, 191, 66, 26, 128, 188, 24, 128, 16, 0, 0 };
        private static readonly byte[] clubLimitPattern2 = new byte[]{ 36, 106, 1, 0, 15, 191, 66, 26, 128, 188, 8, 128, 16, 0, 0 };
        private static readonly byte[] speechListCallLeadPattern = new byte[]{ 139, 76, 36, 20, 104, 255, 255, 255, 0, 82 };
        private static readonly byte[] speechListCallTrailPattern = new byte[]{ 139, 68, 36, 20, 69 };
        private static readonly byte[] speechCheckPattern = new byte[]{ 184, 164, 23, 0, 0 };
        private static readonly byte[] speechCheckPatternTrail = new byte[]{ 85, 139, 172, 36, 172, 23, 0, 0 };
        private static readonly byte[] speechCheckReleaseLeadPattern = new byte[]{ 199, 68, 36, 16, 1, 0, 0, 0, 139, 116, 36, 28, 86 };
        private static readonly byte[] speechCheckReleaseTrailPattern = new byte[]{ 131, 196, 4, 141, 140, 36, 160, 6, 0, 0, 106, 0, 232 };
        private static readonly byte[] nationalTakePattern = new byte[]{ 131, 236, 100, 83, 139, 92, 36, 112, 102, 131, 251, 1, 15, 140, 73, 1, 0, 0, 102, 131, 251, 75, 15, 143, 63, 1, 0, 0 };
        private static readonly byte[] nationalLeavePatternHead = new byte[]{ 139, 84, 36, 4, 83, 15, 191, 202, 193, 225, 3, 51, 219, 86, 138, 129 };
        private static readonly byte[] nationalCandidatesPattern = new byte[]{ 129, 236, 164, 2, 0, 0, 83, 85, 86, 87, 232 };
        private static readonly byte[] staffGetterPattern = new byte[]{ 133, 192, 116, 29, 87, 139, 124, 36, 12, 86, 185, 8, 0, 0, 0, 15, 191, 116, 36, 12, 193, 230, 5, 129, 198 };
        private static readonly byte[] transferFetchPlayerPattern = new byte[]{ 86, 87, 139, 124, 36, 12, 102, 133, 255, 116, 87, 87 };
        private static readonly byte[] transferReleasePlayerPattern = new byte[]{ 139, 68, 36, 4, 102, 139, 8, 81, 80, 232, 18, 0, 0, 0, 131, 196, 8, 195 };
        private static readonly byte[] transferFetchClubPattern = new byte[]{ 83, 86, 87, 139, 124, 36, 20, 102, 129, 255, 200, 0, 117, 22, 139, 68, 36, 24, 139, 76, 36, 16, 80, 81 };
        private static readonly byte[] transferReleaseClubPattern = new byte[]{ 139, 68, 36, 4, 104, 255, 255, 0, 0, 102, 15, 182, 136, 2, 1, 0, 0, 102, 15, 182, 144, 3, 1, 0, 0, 81, 82, 80 };
        private static readonly byte[] transferBuildContractPattern = new byte[]{ 85, 86, 87, 139, 124, 36, 20, 102, 15, 182, 71, 36, 102, 15, 182, 79, 35, 80, 81 };
        private static readonly byte[] transferLoanPattern = new byte[]{ 83, 85, 139, 108, 36, 24, 139, 92, 36, 16, 86, 139, 116, 36, 16, 87, 139, 124, 36, 28, 85, 83, 138, 135 };
        /// <summary>
        /// The transfer deadline and market patterns come as head and tail pieces; the getters
        /// return each piece as its own copy.
        /// </summary>
        private static readonly byte[] transferDeadlinePatternHead = new byte[]{ 51, 192, 102, 129, 61 };
        private static readonly byte[] transferDeadlinePatternTail = new byte[]{ 217, 0, 15, 157, 192, 195 };
        private static readonly byte[] transferMarketPatternHead = new byte[]{ 102, 161 };
        private static readonly byte[] transferMarketPatternTail = new byte[]{ 131, 236, 100, 141, 76, 36, 28, 86, 102, 139, 116, 36, 108, 102, 3, 198, 80, 81 };
        private static readonly byte[] transferMarketCallLeadPattern = new byte[]{ 85 };
        private static readonly byte[] transferMarketCallTrailTail = new byte[]{ 131, 196, 4, 102, 3, 197, 80 };
        private static readonly byte[] transferDeadlineCallLeadPattern = new byte[]{ 131, 236, 44, 83, 85, 86, 87 };
        private static readonly byte[] transferDeadlineCallTrailPattern = new byte[]{ 133, 192, 15, 132, 190, 0, 0, 0, 139, 124, 36, 64 };

        /// <summary>
        /// Pairs the hex string allClubInitialOffset with a Tuple of clubCount (294) and
        /// AddressType.ALL; the KeyValuePair struct and the Tuple cannot be changed once built.
        /// </summary>
        internal static KeyValuePair<string, Tuple<ushort, PlayerEnums.AddressType>> AllClubInitialOffset = new KeyValuePair<string, Tuple<ushort, PlayerEnums.AddressType>>(allClubInitialOffset, new Tuple<ushort, PlayerEnums.AddressType>(clubCount, PlayerEnums.AddressType.ALL));
        /// <summary>
        /// Same shape as AllClubInitialOffset, built from nonPlayableInitialOffset,
        /// nonPlayableCount (130) and AddressType.NON_PLAYABLE.
        /// </summary>
        internal static KeyValuePair<string, Tuple<ushort, PlayerEnums.AddressType>> NonPlayableInitialOffset = new KeyValuePair<string, Tuple<ushort, PlayerEnums.AddressType>>(nonPlayableInitialOffset, new Tuple<ushort, PlayerEnums.AddressType>(nonPlayableCount, PlayerEnums.AddressType.NON_PLAYABLE));
        /// <summary>
        /// Two entries: the raw playerAddress and the result of Tools.SumHex on playerAddress and
        /// gogOffset. The call runs while the type initializer runs, so an exception from it
        /// surfaces as a TypeInitializationException on the first use of any Settings member.
        /// </summary>
        internal static string[] PlayerAddress = new string[] { playerAddress, Tools.SumHex(new string[] { playerAddress, gogOffset }) };
        /// <summary>
        /// Built like PlayerAddress from clubAddress; as a field, it hands the same array instance
        /// to every reader instead of a copy.
        /// </summary>
        internal static string[] ClubAddress = new string[] { clubAddress, Tools.SumHex(new string[] { clubAddress, gogOffset }) };
        /// <summary>
        /// Built from countrySelectionAddress, whose text equals clubAddress, so this array holds
        /// the same two strings as ClubAddress.
        /// </summary>
        internal static string[] CountrySelectionAddress = new string[] { countrySelectionAddress, Tools.SumHex(new string[] { countrySelectionAddress, gogOffset }) };
    }
}
