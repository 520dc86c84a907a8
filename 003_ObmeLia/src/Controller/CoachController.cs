using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObmeLia.Model;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// A human trainer of the string scheme. The trainer index counts the active trainers from 0;
    /// the order table turns it into the Mitspieler id (1-4), whose slot holds the fields.
    /// </summary>
    public class CoachController : EntityController<Coach>
    {
        private const int StockStride = 16;

        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        private readonly int mitspielerId;

        public CoachController(ProcessMemory memory, bool isGog, PlayerEnums.AddressType type, int trainerIndex) : base(memory)
        {
            this.isGog = isGog;
            settings = Settings.ClubAddress;
            UpdateBaseAddress(type);
            mitspielerId = MitspielerIdOf(memory, trainerIndex);
            Coach = GetEntity(((uint)(mitspielerId - 1) * Settings.CoachSlotStride).ToString("X"), type);
        }

        public Coach Coach { get; }

        internal override Coach GetEntity(string offset, PlayerEnums.AddressType type)
        {
            Coach coach = new Coach { Offset = offset, Addresses = AddressPresets.COACH };
            // Without a main module the coach stays empty.
            if (memory.mProc.MainModule == null)
                return coach;
            coach.Firstname = Text(coach, CoachEnums.AddressKey.FIRSTNAME, Coach.FirstnameSize);
            coach.Lastname = Text(coach, CoachEnums.AddressKey.LAST_NAME, Coach.LastnameSize);
            coach.Age = Byte(coach, CoachEnums.AddressKey.AGE);
            coach.Level = Byte(coach, CoachEnums.AddressKey.LEVEL);
            // Low 3 bits the difficulty, bit 7 the lock (Coach.DifficultyByte).
            byte difficulty = Byte(coach, CoachEnums.AddressKey.DIFFICULTY);
            coach.Difficulty = (CoachEnums.Difficulty)(difficulty & 0x7);
            coach.DifficultyLocked = (difficulty & 0x80) != 0;
            coach.CurrentCountry = (PlayerEnums.Country)Byte(coach, CoachEnums.AddressKey.COUNTRY);
            coach.CurrentClubId = Byte(coach, CoachEnums.AddressKey.CLUB);
            coach.CountryNextSeason = (PlayerEnums.Country)Byte(coach, CoachEnums.AddressKey.COUNTRY_NEXT_SEASON);
            coach.ClubIdNextSeason = Byte(coach, CoachEnums.AddressKey.CLUB_NEXT_SEASON);
            coach.ReleaseClause = Byte(coach, CoachEnums.AddressKey.RELEASE_CLAUSE);
            coach.Games = UInt16(coach, CoachEnums.AddressKey.GAMES);
            coach.Wins = UInt16(coach, CoachEnums.AddressKey.WINS);
            coach.SeasonGoal = (CoachEnums.SeasonGoal)UInt16(coach, CoachEnums.AddressKey.SEASON_GOAL);
            coach.ContractYearsLeft = UInt16(coach, CoachEnums.AddressKey.CONTRACT_DURATION);
            coach.ExtensionOption = UInt16(coach, CoachEnums.AddressKey.EXTEND_OPTION);
            coach.BoardTrustBase = (short)UInt16(coach, CoachEnums.AddressKey.TRUST);
            coach.Perks = UInt16(coach, CoachEnums.AddressKey.PERKS);
            coach.Wealth = Int32(coach, CoachEnums.AddressKey.WEALTH, 0);
            coach.Salary = Int32(coach, CoachEnums.AddressKey.SALARY, 0);
            coach.PointBonus = Int32(coach, CoachEnums.AddressKey.POINT_BONUS, 0);
            coach.CupRoundBonus = Int32(coach, CoachEnums.AddressKey.PER_TROPHY_ROUND, 0);
            coach.TitleBonus = Int32(coach, CoachEnums.AddressKey.PER_TITLE, 0);
            coach.SeasonGoalBonus = Int32(coach, CoachEnums.AddressKey.ACHIEVED_BONUS, 0);
            // Four bonus counters, the first two unsigned and the last two signed (as SaveGameCoach).
            byte[] bonus = Bytes(coach, CoachEnums.AddressKey.TRUST_BONUS, 0, 4);
            coach.BoardTrustBonus = bonus[0] + bonus[1] + (sbyte)bonus[2] + (sbyte)bonus[3];
            for (int slot = 0; slot < Coach.MaxStocks; slot++)
            {
                int shift = slot * StockStride;
                coach.Stocks[slot].Country = (PlayerEnums.Country)Bytes(coach, CoachEnums.AddressKey.STOCK_COUNTRY, shift, 1)[0];
                coach.Stocks[slot].ClubId = Bytes(coach, CoachEnums.AddressKey.STOCK_CLUB, shift, 1)[0];
                coach.Stocks[slot].Shares = Int32(coach, CoachEnums.AddressKey.STOCK_SHARES, shift);
                coach.Stocks[slot].Price = BitConverter.ToUInt16(Bytes(coach, CoachEnums.AddressKey.STOCK_PRICE, shift, 2), 0);
            }
            ReadCompetencies(coach);
            coach.Initilisation = false;
            return coach;
        }

        /// <summary>
        /// With neither a release clause, a board release nor a contract under two years, sets
        /// the release clause so that the trainer may take offers. False when it can't be set.
        /// </summary>
        public bool EnsureCanNegotiateOffers()
        {
            if (Coach.CanNegotiateOffers)
                return true;
            string address = GetAddress(memory, Coach, Coach.Addresses[CoachEnums.AddressKey.RELEASE_CLAUSE]);
            byte clause = (byte)(memory.ReadByte(address) | 0x01);
            if (!memory.WriteBytesAtAddress(Convert.ToUInt32(address, 16), new[] { clause }))
                return false;
            Coach.ReleaseClause = clause;
            Logger.Info("Ausstiegsklausel für " + Coach.Firstname + " " + Coach.Lastname + " gesetzt.");
            return true;
        }

        /// <summary>The active human trainers by trainer index; empty when their count can't be read.</summary>
        public static List<KeyValuePair<int, Coach>> GetActiveTrainers(ProcessMemory memory, bool isGog, PlayerEnums.AddressType type)
        {
            var trainers = new List<KeyValuePair<int, Coach>>();
            FixedAddresses fixedAddresses = FixedAddresses.For(memory);
            byte[] count = fixedAddresses == null ? null
                : memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, Settings.ActiveTrainerCountOffset), 2);
            if (count == null)
                return trainers;
            // Clamped to 0-4, as the save game does.
            int active = Math.Max(0, Math.Min(Coach.MaxTrainers, (int)BitConverter.ToInt16(count, 0)));
            for (int index = 0; index < active; index++)
                trainers.Add(new KeyValuePair<int, Coach>(index, new CoachController(memory, isGog, type, index).Coach));
            return trainers;
        }

        /// <summary>
        /// Whether a trainer may get the club for next season: false when a human trainer
        /// coaches it now or takes it over next season, null while no game is attached.
        /// </summary>
        public static bool? IsEligibleNextSeasonClub(ProcessMemory memory, PlayerEnums.Country country, byte clubId)
        {
            if (memory.mProc.MainModule == null)
                return null;
            bool isGog = !memory.Layout.HasOriginalBuildAnchors;
            return !GetActiveTrainers(memory, isGog, PlayerEnums.AddressType.OWN).Any(t =>
                t.Value.CurrentCountry == country && t.Value.CurrentClubId == clubId ||
                t.Value.CountryNextSeason == country && t.Value.ClubIdNextSeason == clubId);
        }

        /// <summary>
        /// The Mitspieler id from the order table (16-bit entries at place × 2, place = index + 1);
        /// an entry outside 1-4 or an unreadable table falls back to the place.
        /// </summary>
        public static int MitspielerIdOf(ProcessMemory memory, int trainerIndex)
        {
            int place = trainerIndex + 1;
            FixedAddresses fixedAddresses = FixedAddresses.For(memory);
            byte[] entry = fixedAddresses == null ? null
                : memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, Settings.MitspielerOrderTableOffset) + (uint)place * 2, 2);
            int id = entry == null ? 0 : BitConverter.ToInt16(entry, 0);
            return id >= 1 && id <= Coach.MaxTrainers ? id : place;
        }

        /// <summary>16 levels × one ushort per CompetencyKey in the trainer's competency record.</summary>
        private void ReadCompetencies(Coach coach)
        {
            FixedAddresses fixedAddresses = FixedAddresses.For(memory);
            var keys = (CoachEnums.CompetencyKey[])Enum.GetValues(typeof(CoachEnums.CompetencyKey));
            byte[] table = fixedAddresses == null ? null : memory.ReadBytesAtAddress(
                fixedAddresses.Runtime(memory, Settings.CoachCompetencyRecordOffset) + (uint)mitspielerId * Settings.CoachCompetencyRecordStride,
                Coach.LevelCount * keys.Length * 2);
            if (table == null)
                return;
            for (int level = 0; level < Coach.LevelCount; level++)
                foreach (var key in keys)
                    coach.CompetencyLevels[level].Set(key, BitConverter.ToUInt16(table, (level * keys.Length + (int)key) * 2));
        }

        private byte[] Bytes(Coach coach, CoachEnums.AddressKey key, int shift, int length)
        {
            string address = GetAddress(memory, coach, Tools.SumHex(coach.Addresses[key], shift.ToString("X")));
            return memory.ReadBytesAtAddress(Convert.ToUInt32(address, 16), length) ?? new byte[length];
        }

        private byte Byte(Coach coach, CoachEnums.AddressKey key)
        {
            return Bytes(coach, key, 0, 1)[0];
        }

        private ushort UInt16(Coach coach, CoachEnums.AddressKey key)
        {
            return BitConverter.ToUInt16(Bytes(coach, key, 0, 2), 0);
        }

        private int Int32(Coach coach, CoachEnums.AddressKey key, int shift)
        {
            return BitConverter.ToInt32(Bytes(coach, key, shift, 4), 0);
        }

        private string Text(Coach coach, CoachEnums.AddressKey key, int length)
        {
            byte[] bytes = Bytes(coach, key, 0, length);
            int end = Array.IndexOf(bytes, (byte)0);
            return Latin1.GetString(bytes, 0, end < 0 ? bytes.Length : end);
        }
    }
}
