namespace ObmeLia.View
{
    using ObmeLia.Model;
    using ObmeLia.Controller;
    using PlayerEnums = ObmeLia.Model.PlayerEnums;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Reading and writing the shown club, and the members Trainer calls: RefreshValues for the
    /// own club, ShowClub and ChosenClub for any other.
    /// </summary>
    public partial class ClubView
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Not known from the code: where a loan slot (Settings.ClubLoanStride, 20 bytes) keeps
        /// amount (int), term index (byte), cancellable flag (byte) and the three rates (shorts
        /// in 1/100 %, one per ClubLoan.TermYears entry). An amount of 0 marks a free slot. They
        /// must match the game's loan slots at working copy + Settings.ClubLoansOffset.
        /// </summary>
        internal const int LoanAmountOffset = 0, LoanTermOffset = 4, LoanCancellableOffset = 5, LoanRatesOffset = 6;

        /// <summary>
        /// Not known from the code: where an investment slot (Settings.ClubInvestmentStride, 16
        /// bytes) keeps kind (byte), index at purchase (short), paid-in sum (int) and base value
        /// (int). A paid-in sum of 0 marks a free slot. They must match the game's investment
        /// slots at working copy + Settings.ClubInvestmentsOffset.
        /// </summary>
        internal const int InvestmentKindOffset = 0, InvestmentIndexOffset = 2, InvestmentPrincipalOffset = 4, InvestmentBaseOffset = 8;

        /// <summary>
        /// Not known from the code: the working-copy offsets of the co-trainer's entry number in
        /// the coach pool and of the goalkeeper coach's in the goalkeeper pool (ushorts, 0 for
        /// none). They must match the game's club working copy (Settings.ClubCacheTableOffset).
        /// </summary>
        internal const uint CoTrainerIdOffset = 5300u, GoalkeeperCoachIdOffset = 5302u;

        /// <summary>
        /// Not known from the code: the name-pool indices of first and last name (ushorts) in a
        /// staff entry (Settings.StaffEntryStride). They must match the coach and goalkeeper
        /// pools beside the known competence, contract and salary fields.
        /// </summary>
        internal const uint StaffFirstnameOffset = 16u, StaffLastnameOffset = 18u;

        /// <summary>
        /// Not known from the code: the layout of the stock block at
        /// Settings.ClubRecordStockOffset in the club record, share price (short) then issued
        /// shares (int). They must match the game's club record.
        /// </summary>
        internal const uint SharePriceOffset = 0u, IssuedSharesOffset = 2u;

        /// <summary>
        /// The stadium blocks in the working copy (SaveGameClub's keys 854, 86C and 884): twelve
        /// shorts of standing places, twelve of seats, twelve bytes of weeks left to build.
        /// </summary>
        private const uint BlockStandingsOffset = 2132u, BlockSeatsOffset = 2156u, BlockWeeksOffset = 2180u;

        /// <summary>
        /// The club values with a fixed place: offsets in the working copy (as ClubRecords.Segments
        /// and SaveGameClub give them), or in the record for the fields the working copy lacks.
        /// Text fields hold one byte more than the text for the terminating zero.
        /// </summary>
        private static readonly ClubField[] Fields =
        {
            ClubField.Text(0, 19, c => c.ClubName, (c, v) => c.ClubName = v),
            ClubField.Text(2076, 28, c => c.StadiumName, (c, v) => c.StadiumName = v),
            ClubField.Text(2105, Club.TownLength, c => c.Town, (c, v) => c.Town = v),
            ClubField.Text(Settings.ClubRecordShortNameOffset, Club.ShortNameLength, c => c.ShortName, (c, v) => c.ShortName = v, true),
            ClubField.Text(Settings.ClubRecordChantOffset, Club.FanTextLength, c => c.Chant, (c, v) => c.Chant = v, true),
            ClubField.Text(Settings.ClubRecordFanNameOffset, Club.FanTextLength, c => c.FanName, (c, v) => c.FanName = v, true),
            ClubField.Byte(2198, c => (byte)c.DisplayUnit, (c, v) => c.DisplayUnit = (ClubEnums.DisplayUnit)v),
            ClubField.Byte(2199, c => (byte)(c.HasFloodLight ? 1 : 0), (c, v) => c.HasFloodLight = v != 0),
            ClubField.Byte(2200, c => (byte)(c.HasGrassHeating ? 1 : 0), (c, v) => c.HasGrassHeating = v != 0),
            ClubField.Byte(2201, c => (byte)(c.HasUpperSeats ? 1 : 0), (c, v) => c.HasUpperSeats = v != 0),
            ClubField.Byte(2202, c => (byte)(c.HasRunningTrack ? 1 : 0), (c, v) => c.HasRunningTrack = v != 0),
            ClubField.Byte(2203, c => (byte)c.FieldCondition, (c, v) => c.FieldCondition = (ClubEnums.FieldCondition)v),
            ClubField.UInt16(2192, c => (ushort)c.Roof, (c, v) => c.Roof = (ClubEnums.Roof)v),
            // The stored capacity follows the blocks, as SaveGameClub.SetBlock keeps it.
            ClubField.Int32(2128, c => c.OpenCapacity(), (c, v) => c.Capacity = v),
            ClubField.Int32(340, c => c.Wealth, (c, v) => c.Wealth = v),
            ClubField.Int32(656, c => c.EarningsLeagueGames, (c, v) => c.EarningsLeagueGames = v),
            ClubField.Int32(696, c => c.EarningsFriendlyGames, (c, v) => c.EarningsFriendlyGames = v),
            ClubField.Int32(1136, c => c.EarningsAds, (c, v) => c.EarningsAds = v),
            ClubField.Int32(964, c => c.SponsorCash, (c, v) => c.SponsorCash = v),
            ClubField.Byte(957, c => c.SponsorPeriod, (c, v) => c.SponsorPeriod = v),
            ClubField.Int32(952, c => c.GrantPot, (c, v) => c.GrantPot = v),
            ClubField.Int16(948, c => c.GrantRate, (c, v) => c.GrantRate = v),
            ClubField.Byte(142, c => c.Respect, (c, v) => c.Respect = v),
            ClubField.Byte(154, c => c.Will2Win, (c, v) => c.Will2Win = v),
            ClubField.Byte(156, c => c.Spirit, (c, v) => c.Spirit = v),
            ClubField.Byte(157, c => c.Pressing, (c, v) => c.Pressing = v),
            ClubField.Byte(158, c => c.OffsideTrap, (c, v) => c.OffsideTrap = v),
            ClubField.Byte(159, c => c.AntiOffsideTrap, (c, v) => c.AntiOffsideTrap = v),
            ClubField.UInt16(160, c => c.TeamSkills, (c, v) => c.TeamSkills = v),
            ClubField.Byte(2380, c => c.TeamCohesion, (c, v) => c.TeamCohesion = v),
            ClubField.UInt16(2068, c => c.FreeTickets, (c, v) => c.FreeTickets = v),
            ClubField.UInt16(2070, c => c.RoadGameSupport, (c, v) => c.RoadGameSupport = v),
            new ClubField(232, Club.JerseyLength, c => c.Jersey, (c, v) => c.Jersey = v),
            ClubField.Byte(238, c => (byte)c.FanTurnout, (c, v) => c.FanTurnout = (ClubEnums.FanTurnout)v),
            ClubField.Byte(239, c => (byte)c.FanType, (c, v) => c.FanType = (ClubEnums.FanType)v),
            ClubField.Byte(242, c => (byte)c.Article, (c, v) => c.Article = (ClubEnums.Article)v),
            ClubField.Byte(243, c => c.FanFriendshipId, (c, v) => c.FanFriendshipId = v),
            ClubField.Byte(244, c => c.ArchRivalId, (c, v) => c.ArchRivalId = v),
            ClubField.Byte(245, c => (byte)c.Board, (c, v) => c.Board = (ClubEnums.Board)v),
            ClubField.Byte(248, c => (byte)c.Preposition, (c, v) => c.Preposition = (ClubEnums.Preposition)v),
            ClubField.Byte(257, c => c.Association, (c, v) => c.Association = v),
            ClubField.Byte(Settings.ClubPublicImageOffset, c => c.PublicImage, (c, v) => c.PublicImage = v),
            ClubField.Int16(5176, c => c.MapX, (c, v) => c.MapX = v),
            ClubField.Int16(5178, c => c.MapY, (c, v) => c.MapY = v),
            ClubField.Byte(Settings.ClubSeasonTicketDiscountOffset, c => c.SeasonTicketDiscount, (c, v) => c.SeasonTicketDiscount = v),
            ClubField.Byte(Settings.ClubSeasonTicketQuotaOffset, c => c.SeasonTicketQuota, (c, v) => c.SeasonTicketQuota = v),
            ClubField.Int16(Settings.ClubStandingPriceOffset, c => c.StandingPrice, (c, v) => c.StandingPrice = v),
            ClubField.Int16(Settings.ClubSeatPriceOffset, c => c.SeatPrice, (c, v) => c.SeatPrice = v),
            ClubField.Int16(Settings.ClubSecurityOffset, c => c.Security, (c, v) => c.Security = v),
            ClubField.Byte(Settings.ClubLawFirmOffset, c => c.LawFirm, (c, v) => c.LawFirm = v),
            ClubField.Byte(Settings.ClubStatisticsOffset, c => c.StatisticsDepartment, (c, v) => c.StatisticsDepartment = v),
            ClubField.Byte(Settings.ClubComputerOffset, c => (byte)(c.HasComputerDepartment ? 1 : 0), (c, v) => c.HasComputerDepartment = v != 0),
            ClubField.Int32(Settings.ClubSlushFundOffset, c => c.SlushFund, (c, v) => c.SlushFund = v),
            ClubField.Int16(Settings.ClubSlushFundRateOffset, c => c.SlushFundRate, (c, v) => c.SlushFundRate = v),
            ClubField.Int32(Settings.ClubLegalCostsOffset, c => c.LegalCosts, (c, v) => c.LegalCosts = v),
            ClubField.Int16(Settings.ClubOverdraftLimitOffset, c => c.OverdraftLimit, (c, v) => c.OverdraftLimit = v),
            ClubField.Byte(Settings.ClubLicenceOffset, c => c.Licence, (c, v) => c.Licence = v),
            ClubField.Byte(Settings.ClubRequirementsOffset, c => c.Requirements, (c, v) => c.Requirements = v),
            ClubField.Byte(Settings.ClubDebtLimitOffset, c => c.DebtLimit, (c, v) => c.DebtLimit = v),
            ClubField.Byte(Settings.ClubSpectatorLimitOffset, c => c.SpectatorLimit, (c, v) => c.SpectatorLimit = v),
            ClubField.UInt16(Settings.ClubSalaryLimitOffset, c => c.SalaryLimit, (c, v) => c.SalaryLimit = v),
            ClubField.Int16(Settings.ClubTransferLimitOffset, c => c.TransferLimit, (c, v) => c.TransferLimit = v),
            ClubField.Byte(Settings.ClubBriberyOffset, c => c.Bribery, (c, v) => c.Bribery = v),
            ClubField.UInt32(Settings.ClubShortCampOffset, c => c.ShortCamp, (c, v) => c.ShortCamp = v),
            ClubField.Byte(Settings.ClubSponsorRequestsOffset, c => c.SponsorRequests, (c, v) => c.SponsorRequests = v),
            ClubField.Int32(Settings.ClubScoutSpendingOffset, c => c.ScoutSpending, (c, v) => c.ScoutSpending = v),
        };

        /// <summary>
        /// Each department beside its plan for the next season. A department changed here is also
        /// planned, so the choice holds; an unchanged one leaves the game's plan alone.
        /// </summary>
        private static readonly KeyValuePair<uint, uint>[] PlannedDepartments =
        {
            new KeyValuePair<uint, uint>(Settings.ClubLawFirmOffset, Settings.ClubPlannedLawFirmOffset),
            new KeyValuePair<uint, uint>(Settings.ClubStatisticsOffset, Settings.ClubPlannedStatisticsOffset),
            new KeyValuePair<uint, uint>(Settings.ClubComputerOffset, Settings.ClubPlannedComputerOffset),
        };

        /// <summary>The club's places in the game and its data as read, kept for the save.</summary>
        private ClubSquads.Entry shownEntry;
        private uint shownRecord;
        private List<uint> shownCopies = new List<uint>();
        private byte[] shownImage;

        internal ClubSquads.Entry ChosenClub
        {
            get { return chosenClub; }
        }

        /// <summary>
        /// OWN shows the human club, the one the club pointer's working copy holds; any other type
        /// shows the club at that index of the club record table.
        /// </summary>
        internal void RefreshValues(PlayerEnums.AddressType type, int? index)
        {
            FixedAddresses fixedAddresses = IsGameRunning(true) ? FixedAddresses.For(Memory) : null;
            List<ClubSquads.Entry> clubs = ClubSquads.Clubs(Memory, fixedAddresses);
            ClubSquads.Entry entry = null;
            if (type == PlayerEnums.AddressType.OWN && fixedAddresses != null)
            {
                clubController = new ClubController(Memory, !Memory.Layout.HasOriginalBuildAnchors, type, false);
                Club own = clubController.EntityList.FirstOrDefault();
                entry = own == null ? null : clubs.FirstOrDefault(c => c.Is(own.Country, own.Id));
                if (entry != null)
                    lastHumanClub = new KeyValuePair<PlayerEnums.Country, byte>(entry.Country, entry.Id);
            }
            else if (index.HasValue)
            {
                entry = clubs.FirstOrDefault(c => c.Index == index.Value);
            }
            clubSelection.Clubs = clubs;
            clubSelection.Show(entry);
            ShowClub(fixedAddresses, entry);
        }

        /// <summary>Shows the club, or the last chosen one, or the first of the list when null.</summary>
        internal void ShowClub(ClubSquads.Entry entry)
        {
            if (entry == null)
            {
                List<ClubSquads.Entry> clubs = IsGameRunning(true) ? ClubSquads.Clubs(Memory, FixedAddresses.For(Memory)) : new List<ClubSquads.Entry>();
                entry = (chosenClub == null ? null : clubs.FirstOrDefault(c => c.Index == chosenClub.Index)) ?? clubs.FirstOrDefault();
            }
            chosenClub = entry;
            RefreshValues(PlayerEnums.AddressType.ALL, entry == null ? (int?)null : entry.Index);
        }

        private void ClubPicked(ClubSquads.Entry entry)
        {
            ShowClub(entry);
            ClubChosen?.Invoke(entry);
        }

        private void ShowClub(FixedAddresses fixedAddresses, ClubSquads.Entry entry)
        {
            shownEntry = entry;
            shownCopies = entry == null ? new List<uint>() : ClubRecords.WorkingCopies(Memory, fixedAddresses, entry.Country, entry.Id);
            club = entry == null ? null : ReadClub(fixedAddresses, entry);
            ClubTabControl.Enabled = SaveBtn.Enabled = club != null;
            if (club != null && bindingSource == null)
            {
                InitClubTabControl();
            }
            else if (bindingSource != null)
            {
                bindingSource.DataSource = (object)club ?? typeof(Club);
                ShowStadium();
                ShowEditorSettings();
                ShowBudget();
                ShowRequirements();
            }
            ShowAppointments();
            ShowLiveMatch();
        }

        private Club ReadClub(FixedAddresses fixedAddresses, ClubSquads.Entry entry)
        {
            shownRecord = fixedAddresses.Runtime(Memory, Settings.ClubRecordTableOffset) + (uint)entry.Index * Settings.ClubRecordStride;
            byte[] image = shownImage = ClubRecords.Image(Memory, fixedAddresses, entry.Index, entry.Country, entry.Id);
            byte[] copy = shownCopies.Count > 0 ? Memory.ReadBytesAtAddress(shownCopies[0], ClubRecords.WorkingCopyLength) : null;
            byte[] record = Memory.ReadBytesAtAddress(shownRecord, (int)Settings.ClubRecordStride) ?? new byte[Settings.ClubRecordStride];
            var loaded = new Club { Id = entry.Id, Country = entry.Country, HasRecord = true };
            foreach (ClubField field in Fields)
            {
                // Working-copy fields outside the segments are only in the working copy itself.
                byte[] source = field.InRecord ? record : InSegment(field.Offset, field.Length) || copy == null ? image : copy;
                field.Set(loaded, source.Skip((int)field.Offset).Take(field.Length).ToArray());
            }
            for (int block = 0; block < Club.BlockCount; block++)
            {
                loaded.SetStandings(block, BitConverter.ToInt16(image, (int)BlockStandingsOffset + block * 2));
                loaded.SetSeats(block, BitConverter.ToInt16(image, (int)BlockSeatsOffset + block * 2));
                loaded.SetWeeks(block, image[BlockWeeksOffset + block]);
            }
            for (int kind = 0; kind < ClubInvestment.KindNames.Length; kind++)
                loaded.InvestmentIndices[kind] = GameRates.InvestmentIndex(Memory, fixedAddresses, kind);
            for (int slot = 0; slot < Settings.ClubLoanSlots; slot++)
            {
                int at = (int)(Settings.ClubLoansOffset + slot * Settings.ClubLoanStride);
                if (BitConverter.ToInt32(image, at + LoanAmountOffset) == 0) continue;
                ClubLoan loan = ClubLoan.New(BitConverter.ToInt32(image, at + LoanAmountOffset), image[at + LoanTermOffset], image[at + LoanCancellableOffset] != 0, 0);
                for (int term = 0; term < ClubLoan.TermYears.Length; term++)
                    loan.Rates[term] = BitConverter.ToInt16(image, at + LoanRatesOffset + term * 2);
                loan.Slot = slot;
                loaded.Loans.Add(loan);
            }
            for (int slot = 0; slot < Settings.ClubInvestmentSlots; slot++)
            {
                int at = (int)(Settings.ClubInvestmentsOffset + slot * Settings.ClubInvestmentStride);
                if (BitConverter.ToInt32(image, at + InvestmentPrincipalOffset) == 0) continue;
                ClubInvestment investment = ClubInvestment.New(image[at + InvestmentKindOffset], BitConverter.ToInt32(image, at + InvestmentPrincipalOffset), loaded.InvestmentIndices);
                investment.IndexAtPurchase = BitConverter.ToInt16(image, at + InvestmentIndexOffset);
                investment.Base = BitConverter.ToInt32(image, at + InvestmentBaseOffset);
                investment.Slot = slot;
                loaded.Investments.Add(investment);
            }
            loaded.IsListed = ClubRecords.IsListed(Memory, fixedAddresses, entry.Country, entry.Id) == true;
            loaded.SharePrice = BitConverter.ToInt16(record, (int)(Settings.ClubRecordStockOffset + SharePriceOffset));
            loaded.IssuedShares = BitConverter.ToInt32(record, (int)(Settings.ClubRecordStockOffset + IssuedSharesOffset));
            ReadStaff(fixedAddresses, loaded, copy ?? image);
            loaded.Initilisation = false;
            return loaded;
        }

        private void ReadStaff(FixedAddresses fixedAddresses, Club loaded, byte[] copy)
        {
            loaded.CoTrainerId = BitConverter.ToUInt16(copy, (int)CoTrainerIdOffset);
            loaded.GoalkeeperCoachId = BitConverter.ToUInt16(copy, (int)GoalkeeperCoachIdOffset);
            byte[] coTrainer = StaffEntry(fixedAddresses.CoachPoolTable, loaded.CoTrainerId, Settings.CoachPoolCapacity);
            if (coTrainer != null)
            {
                loaded.CoTrainerFirstname = StaffName(coTrainer, StaffFirstnameOffset);
                loaded.CoTrainerLastname = StaffName(coTrainer, StaffLastnameOffset);
                loaded.CoTrainerCompetence = coTrainer[Settings.StaffCompetenceOffset];
                loaded.CoTrainerContract = coTrainer[Settings.StaffContractOffset];
                loaded.CoTrainerSalary = BitConverter.ToInt32(coTrainer, (int)Settings.StaffSalaryOffset);
            }
            byte[] goalkeeperCoach = StaffEntry(fixedAddresses.GoalkeeperCoachTable, loaded.GoalkeeperCoachId, Settings.GoalkeeperCoachCapacity);
            if (goalkeeperCoach != null)
            {
                loaded.GoalkeeperCoachFirstname = StaffName(goalkeeperCoach, StaffFirstnameOffset);
                loaded.GoalkeeperCoachLastname = StaffName(goalkeeperCoach, StaffLastnameOffset);
                loaded.GoalkeeperCoachCompetence = goalkeeperCoach[Settings.StaffCompetenceOffset];
                loaded.GoalkeeperCoachContract = goalkeeperCoach[Settings.StaffContractOffset];
                loaded.GoalkeeperCoachSalary = BitConverter.ToInt32(goalkeeperCoach, (int)Settings.StaffSalaryOffset);
            }
        }

        /// <summary>The entry's address in its pool, or null for id 0, an id past the pool or an unknown pool.</summary>
        private uint? StaffAddress(uint? table, ushort id, int capacity)
        {
            return table.HasValue && id != 0 && id < capacity ? Memory.ModuleBase + table.Value + id * Settings.StaffEntryStride : (uint?)null;
        }

        private byte[] StaffEntry(uint? table, ushort id, int capacity)
        {
            uint? address = StaffAddress(table, id, capacity);
            return address.HasValue ? Memory.ReadBytesAtAddress(address.Value, (int)Settings.StaffEntryStride) : null;
        }

        private string StaffName(byte[] entry, uint offset)
        {
            return new NamePoolResolver(Memory).ReadName(BitConverter.ToUInt16(entry, (int)offset), Latin1) ?? "";
        }

        private static bool InSegment(uint working, int length)
        {
            return ClubRecords.Segments.Any(s => working >= s.Working && working + length <= s.Working + s.Length);
        }

        /// <summary>
        /// Writes the club to every working copy the cache lists and, through the segments, to its
        /// record; fields only the record holds go to the record alone.
        /// </summary>
        private void WriteClub(FixedAddresses fixedAddresses)
        {
            foreach (ClubField field in Fields)
                Write(field.Offset, field.Get(club), field.InRecord);
            foreach (KeyValuePair<uint, uint> department in PlannedDepartments)
            {
                byte[] current = Fields.First(f => f.Offset == department.Key).Get(club);
                if (current[0] != shownImage[department.Key])
                    Write(department.Value, current, false);
            }
            for (int block = 0; block < Club.BlockCount; block++)
            {
                Write(BlockStandingsOffset + (uint)block * 2, BitConverter.GetBytes(club.GetStandings(block)), false);
                Write(BlockSeatsOffset + (uint)block * 2, BitConverter.GetBytes(club.GetSeats(block)), false);
                Write(BlockWeeksOffset + (uint)block, new[] { club.GetWeeks(block) }, false);
            }
            for (int slot = 0; slot < Settings.ClubLoanSlots; slot++)
            {
                // Loans fill the slots from the first on; the slots after the last loan are cleared.
                var bytes = new byte[Settings.ClubLoanStride];
                if (slot < club.Loans.Count)
                {
                    ClubLoan loan = club.Loans[slot];
                    BitConverter.GetBytes(loan.Amount).CopyTo(bytes, LoanAmountOffset);
                    bytes[LoanTermOffset] = loan.Term;
                    bytes[LoanCancellableOffset] = (byte)(loan.Cancellable ? 1 : 0);
                    for (int term = 0; term < ClubLoan.TermYears.Length; term++)
                        BitConverter.GetBytes(loan.Rates[term]).CopyTo(bytes, LoanRatesOffset + term * 2);
                }
                Write(Settings.ClubLoansOffset + (uint)slot * Settings.ClubLoanStride, bytes, false);
            }
            for (int slot = 0; slot < Settings.ClubInvestmentSlots; slot++)
            {
                var bytes = new byte[Settings.ClubInvestmentStride];
                if (slot < club.Investments.Count)
                {
                    ClubInvestment investment = club.Investments[slot];
                    bytes[InvestmentKindOffset] = investment.Kind;
                    BitConverter.GetBytes(investment.IndexAtPurchase).CopyTo(bytes, InvestmentIndexOffset);
                    BitConverter.GetBytes(investment.Principal).CopyTo(bytes, InvestmentPrincipalOffset);
                    BitConverter.GetBytes(investment.Base).CopyTo(bytes, InvestmentBaseOffset);
                }
                Write(Settings.ClubInvestmentsOffset + (uint)slot * Settings.ClubInvestmentStride, bytes, false);
            }
            // Only a listed club's share price is the user's to change.
            if (club.IsListed)
                Write(Settings.ClubRecordStockOffset + SharePriceOffset, BitConverter.GetBytes(club.SharePrice), true);
            WriteStaff(StaffAddress(fixedAddresses.CoachPoolTable, club.CoTrainerId, Settings.CoachPoolCapacity),
                club.CoTrainerFirstname, club.CoTrainerLastname, club.CoTrainerCompetence, club.CoTrainerContract, club.CoTrainerSalary);
            WriteStaff(StaffAddress(fixedAddresses.GoalkeeperCoachTable, club.GoalkeeperCoachId, Settings.GoalkeeperCoachCapacity),
                club.GoalkeeperCoachFirstname, club.GoalkeeperCoachLastname, club.GoalkeeperCoachCompetence, club.GoalkeeperCoachContract, club.GoalkeeperCoachSalary);
        }

        private void Write(uint offset, byte[] bytes, bool inRecord)
        {
            if (inRecord)
            {
                Memory.WriteBytesAtAddress(shownRecord + offset, bytes);
                return;
            }
            foreach (uint copy in shownCopies)
                Memory.WriteBytesAtAddress(copy + offset, bytes);
            uint? recordField = ClubRecords.RecordField(shownRecord, offset, bytes.Length);
            if (recordField.HasValue)
                Memory.WriteBytesAtAddress(recordField.Value, bytes);
        }

        private void WriteStaff(uint? address, string firstname, string lastname, byte competence, byte contract, int salary)
        {
            if (!address.HasValue) return;
            Memory.WriteBytesAtAddress(address.Value + Settings.StaffCompetenceOffset, new[] { Math.Min(competence, Settings.MaxStaffCompetence) });
            Memory.WriteBytesAtAddress(address.Value + Settings.StaffContractOffset, new[] { contract });
            Memory.WriteBytesAtAddress(address.Value + Settings.StaffSalaryOffset, BitConverter.GetBytes(salary));
            WriteStaffName(address.Value + StaffFirstnameOffset, firstname);
            WriteStaffName(address.Value + StaffLastnameOffset, lastname);
        }

        /// <summary>A changed name points the entry at the pool's entry for it, appended when the pool lacks it.</summary>
        private void WriteStaffName(uint address, string name)
        {
            var names = new NamePoolResolver(Memory);
            byte[] index = Memory.ReadBytesAtAddress(address, 2);
            if (index == null || string.IsNullOrEmpty(name) || names.ReadName(BitConverter.ToUInt16(index, 0), Latin1) == name) return;
            ushort? found = names.FindIndexOf(name, Latin1) ?? names.AppendName(name, Latin1);
            if (found.HasValue)
                Memory.WriteBytesAtAddress(address, BitConverter.GetBytes(found.Value));
        }

        private void SaveBtn_Click(object sender, EventArgs e)
        {
            if (club == null || !IsGameRunning(false)) return;
            // Commits the box that still has focus into the club before it is written.
            Validate();
            FixedAddresses fixedAddresses = FixedAddresses.For(Memory);
            if (fixedAddresses == null) return;
            WriteClub(fixedAddresses);
            SaveBoardTrust();
            SaveRates();
            ApplyLiveMatch();
            AnstossTrainer.Shared.Logger.Info("Verein " + club.ClubName + " gespeichert.");
        }

        /// <summary>The human club is looked up again, because the club pointer may have moved.</summary>
        private void ReloadBtn_Click(object sender, EventArgs e)
        {
            if (shownEntry != null && lastHumanClub.HasValue && shownEntry.Is(lastHumanClub.Value.Key, lastHumanClub.Value.Value))
                RefreshValues(PlayerEnums.AddressType.OWN, null);
            else
                ShowClub(shownEntry);
        }

        /// <summary>
        /// One club value at a fixed place: Get gives the bytes to write, Set takes the bytes read.
        /// </summary>
        private sealed class ClubField
        {
            internal ClubField(uint offset, int length, Func<Club, byte[]> get, Action<Club, byte[]> set, bool inRecord = false)
            {
                Offset = offset; Length = length; Get = get; Set = set; InRecord = inRecord;
            }

            internal uint Offset { get; }
            internal int Length { get; }
            internal Func<Club, byte[]> Get { get; }
            internal Action<Club, byte[]> Set { get; }
            internal bool InRecord { get; }

            internal static ClubField Byte(uint offset, Func<Club, byte> get, Action<Club, byte> set)
            {
                return new ClubField(offset, 1, c => new[] { get(c) }, (c, b) => set(c, b[0]));
            }

            internal static ClubField Int16(uint offset, Func<Club, short> get, Action<Club, short> set)
            {
                return new ClubField(offset, 2, c => BitConverter.GetBytes(get(c)), (c, b) => set(c, BitConverter.ToInt16(b, 0)));
            }

            internal static ClubField UInt16(uint offset, Func<Club, ushort> get, Action<Club, ushort> set)
            {
                return new ClubField(offset, 2, c => BitConverter.GetBytes(get(c)), (c, b) => set(c, BitConverter.ToUInt16(b, 0)));
            }

            internal static ClubField Int32(uint offset, Func<Club, int> get, Action<Club, int> set)
            {
                return new ClubField(offset, 4, c => BitConverter.GetBytes(get(c)), (c, b) => set(c, BitConverter.ToInt32(b, 0)));
            }

            internal static ClubField UInt32(uint offset, Func<Club, uint> get, Action<Club, uint> set)
            {
                return new ClubField(offset, 4, c => BitConverter.GetBytes(get(c)), (c, b) => set(c, BitConverter.ToUInt32(b, 0)));
            }

            /// <summary>Latin-1 text of at most length characters, zero-padded to length + 1 bytes.</summary>
            internal static ClubField Text(uint offset, int length, Func<Club, string> get, Action<Club, string> set, bool inRecord = false)
            {
                Func<Club, byte[]> write = c =>
                {
                    string text = get(c) ?? "";
                    var bytes = new byte[length + 1];
                    Latin1.GetBytes(text.Length > length ? text.Substring(0, length) : text).CopyTo(bytes, 0);
                    return bytes;
                };
                Action<Club, byte[]> read = (c, b) =>
                {
                    int end = Array.IndexOf(b, (byte)0);
                    set(c, Latin1.GetString(b, 0, end < 0 ? length : end));
                };
                return new ClubField(offset, length + 1, write, read, inRecord);
            }
        }
    }
}
