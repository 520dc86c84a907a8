/*
 * Edits one human trainer of the running game in a tabbed form built in code. RefreshValues
 * creates a CoachController for the given trainer index and loads the Coach. It reads that
 * trainer's achievements, champion bets and friendlies from record tables addressed by his
 * Mitspieler id, then fills every input. Save copies the inputs back into the Coach, writes each
 * field to memory and calls RefreshValues again, so the form shows what memory now holds. The
 * coach, trainerIndex and mitspielerId fields that RefreshValues sets feed all address helpers, so
 * a refresh with the game running has to happen before saving or the national-coach actions do
 * anything. The national-coach tab hands post requests to NationalCoachInjector and squad changes
 * to NationalSquads.
 */
using AnstossTrainer.Shared;
using ObmeLia.Controller;
using ObmeLia.Model;
using ObmeLia.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AddressKey = ObmeLia.Model.CoachEnums.AddressKey;

namespace ObmeLia.View
{
    /// <summary>
    /// A human trainer: person, contract, achievements, the competencies of his level and his
    /// shares, saved back to his slot and records; and a national coach post requested through
    /// the game's own offer processing, with that country's squad.
    /// </summary>
    public class CoachView : EntityView
    {
        /// <summary>
        /// Names are stored one byte per character. Characters outside Latin-1 are encoded as '?'
        /// by this encoding's default fallback.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Not known from the code: where a champion bet keeps its stake (int) and odds (short) in
        /// its 32-byte entry; only the champion at +24 is known. The five entries are taken to
        /// follow LeagueSettings.LeagueCountries, as five of them fill the space up to the level
        /// block. They must match the game's bet entries.
        /// </summary>
        internal const uint BetStakeOffset = 0;
        /// <summary>
        /// The odds come right after the 4-byte int stake at 0, so they take bytes 4 and 5 of the
        /// entry.
        /// </summary>
        internal const uint BetOddsOffset = 4;

        /// <summary>
        /// Not known from the code: how the chosen friendlies lie in the trainer's friendly block
        /// (from +54, before the results at +72): taken as one 6-byte entry per friendly day, the
        /// opponent's country at +0 and the home flag at +2. They must match the game's block.
        /// </summary>
        internal const uint FriendlyStride = 6;
        /// <summary>
        /// The home flag comes right after the 2-byte country at 0. Reads take the whole 6-byte
        /// entry, but writes touch only these two ushorts.
        /// </summary>
        internal const uint FriendlyHomeOffset = 2;

        private readonly TabControl tabControl;
        private readonly TextBox firstnameInput, lastnameInput;
        private readonly ComboBox levelInput, difficultyInput, vehicleInput, housingInput;
        private readonly CheckBox difficultyLockedInput, extensionInput, releaseClauseInput, publishedInput;
        private readonly Label clubValue, nextClubValue, winsValue, status;
        private readonly List<Number> numbers = new List<Number>();
        /// <summary>
        /// One box per achievement counter, in the same order as CoachAchievements.Offsets, which
        /// the read and write loops index with the same i.
        /// </summary>
        private readonly TextBox[] achievementInputs = new TextBox[CoachAchievements.Names.Length];
        /// <summary>
        /// The boxes are indexed by (int)key, so the competency keys must be the values 0 to n-1.
        /// Their count is also the per-level width in CompetencyAddress.
        /// </summary>
        private readonly TextBox[] competencyInputs = new TextBox[Enum.GetValues(typeof(CoachEnums.CompetencyKey)).Length];
        private readonly Label[] stockClubValues = new Label[Coach.MaxStocks];
        private readonly TextBox[] stockSharesInputs = new TextBox[Coach.MaxStocks];
        private readonly TextBox[] stockPriceInputs = new TextBox[Coach.MaxStocks];
        private readonly Button saveButton;
        /// <summary>
        /// Row i belongs to LeagueSettings.LeagueCountries[i], both for the shown tip and for the
        /// bet entry address with index i.
        /// </summary>
        private readonly ComboBox[] betChampionInputs = new ComboBox[LeagueSettings.LeagueCountries.Length];
        private readonly TextBox[] betStakeInputs = new TextBox[LeagueSettings.LeagueCountries.Length];
        private readonly TextBox[] betOddsInputs = new TextBox[LeagueSettings.LeagueCountries.Length];
        private readonly ComboBox[] friendlyOpponentInputs = new ComboBox[NationalFriendly.Days.Length];
        private readonly CheckBox[] friendlyHomeInputs = new CheckBox[NationalFriendly.Days.Length];

        // National coach
        private readonly ComboBox nationalCountryInput;
        private readonly TextBox nationalSalaryInput, nationalBonusInput;
        private readonly Label nationalStatus;
        private readonly ListView nationalSquadList;

        /// <summary>
        /// Stays null until a refresh finds the game running. Save, ShowCompetencies and the
        /// national actions check it.
        /// </summary>
        private Coach coach;
        private int trainerIndex;
        /// <summary>
        /// Every record address (achievements, competencies, bets, friendlies) is offset by this id
        /// times its table's stride.
        /// </summary>
        private int mitspielerId;

        /// <summary>A text box for a number of the trainer, with how it is read from and put into the model.</summary>
        private sealed class Number
        {
            internal TextBox Input;
            /// <summary>
            /// Get and Set go through long so that one list can serve byte, ushort and int fields.
            /// Each Set casts back to the field's own width.
            /// </summary>
            internal Func<Coach, long> Get;
            internal Action<Coach, long> Set;
            /// <summary>The text shown after loading, which a cap may have changed.</summary>
            internal string Loaded;
        }

        public CoachView(ProcessMemory memory, ProcessController controller) : base(memory, controller)
        {
            Name = "CoachView";
            Size = new Size(630, 423);
            Font = new Font("Microsoft Sans Serif", 8.25F);
            BackgroundImage = Resources.TabControl;

            tabControl = new TabControl { Name = "CoachTabControl", Location = new Point(20, 13), Size = new Size(594, 372) };

            var person = AddPage("Person");
            firstnameInput = AddText(person, "Vorname", 6, 9);
            lastnameInput = AddText(person, "Nachname", 30, 15);
            // Rows are 24 px apart, and AddNumber advances y by reference for the next row.
            int y = 54;
            AddNumber(person, ref y, "Alter", c => c.Age, (c, v) => c.Age = (byte)v, ByteMax255_TextChanged);
            // The stored level is the item index, not the shown number. Refresh selects index
            // Level capped at MaxLevel, and Save writes SelectedIndex back as the level.
            levelInput = AddChoice(person, "Trainerstufe", y, Enumerable.Range(Coach.MinLevel, Coach.LevelCount).Select(i => (object)i).ToArray());
            // The competencies follow the level they belong to.
            levelInput.SelectedIndexChanged += (s, e) => ShowCompetencies();
            y += 24;
            // The difficulty has 3 bits; values the enum doesn't name show as numbers.
            difficultyInput = AddChoice(person, "Schwierigkeitsgrad", y, Enumerable.Range(0, 8)
                .Select(i => (object)PlayerEnums.GetDescription((CoachEnums.Difficulty)i)).ToArray());
            difficultyLockedInput = new CheckBox { Text = "gesperrt", Location = new Point(270, y), AutoSize = true };
            person.Controls.Add(difficultyLockedInput);
            y += 24;
            AddNumber(person, ref y, "Privatvermögen", c => c.Wealth, (c, v) => c.Wealth = (int)v, IntMaxNumber_TextChanged);
            AddNumber(person, ref y, "Spiele", c => c.Games, (c, v) => c.Games = (ushort)v, UshortMaxNumber_TextChanged);
            // The win rate is read-only and comes from the model after each refresh.
            AddNumber(person, ref y, "Siege", c => c.Wins, (c, v) => c.Wins = (ushort)v, UshortMaxNumber_TextChanged);
            winsValue = AddValue(person, "Siegquote", y);

            var contract = AddPage("Vertrag");
            clubValue = AddValue(contract, "Verein", 6);
            nextClubValue = AddValue(contract, "Verein nächste Saison", 30);
            y = 54;
            AddNumber(contract, ref y, "Gehalt", c => c.Salary, (c, v) => c.Salary = (int)v, IntMaxNumber_TextChanged);
            AddNumber(contract, ref y, "Punktprämie", c => c.PointBonus, (c, v) => c.PointBonus = (int)v, IntMaxNumber_TextChanged);
            AddNumber(contract, ref y, "Prämie je Pokalrunde", c => c.CupRoundBonus, (c, v) => c.CupRoundBonus = (int)v, IntMaxNumber_TextChanged);
            AddNumber(contract, ref y, "Titelprämie", c => c.TitleBonus, (c, v) => c.TitleBonus = (int)v, IntMaxNumber_TextChanged);
            AddNumber(contract, ref y, "Prämie Saisonziel", c => c.SeasonGoalBonus, (c, v) => c.SeasonGoalBonus = (int)v, IntMaxNumber_TextChanged);
            // The season goal is edited as its raw ushort value and cast back to the enum on save.
            AddNumber(contract, ref y, "Saisonziel", c => (ushort)c.SeasonGoal, (c, v) => c.SeasonGoal = (CoachEnums.SeasonGoal)v, UshortMaxNumber_TextChanged);
            AddNumber(contract, ref y, "Restlaufzeit (Jahre)", c => c.ContractYearsLeft, (c, v) => c.ContractYearsLeft = (ushort)v, UshortMaxNumber_TextChanged);
            // The box shows BoardTrust, but Save writes BoardTrustBase to the TRUST field.
            AddNumber(contract, ref y, "Vertrauen des Vorstandes", c => c.BoardTrust, (c, v) => c.BoardTrust = (byte)v, BoardTrustMax_TextChanged);
            vehicleInput = AddChoice(contract, "Fahrzeug", y, Enum.GetValues(typeof(CoachEnums.VehiclePerk)).Cast<object>().ToArray());
            y += 24;
            housingInput = AddChoice(contract, "Wohnung", y, Enum.GetValues(typeof(CoachEnums.HousingPerk)).Cast<object>().ToArray());
            // The perks show their descriptions, e.g. "Stufe 1".
            vehicleInput.FormattingEnabled = housingInput.FormattingEnabled = true;
            vehicleInput.Format += (s, e) => e.Value = PlayerEnums.GetDescription((Enum)e.ListItem);
            housingInput.Format += (s, e) => e.Value = PlayerEnums.GetDescription((Enum)e.ListItem);
            extensionInput = new CheckBox { Text = "Verlängerungsoption", Location = new Point(330, 54), AutoSize = true };
            releaseClauseInput = new CheckBox { Text = "Ausstiegsklausel", Location = new Point(330, 78), AutoSize = true };
            // Save stores the published flag only together with a ticked release clause.
            publishedInput = new CheckBox { Text = "Ausstiegsklausel veröffentlicht", Location = new Point(330, 102), AutoSize = true };
            contract.Controls.AddRange(new Control[] { extensionInput, releaseClauseInput, publishedInput });

            var achievements = AddPage("Erfolge");
            for (int i = 0; i < achievementInputs.Length; i++)
                achievementInputs[i] = AddInput(achievements, CoachAchievements.Names[i], 6 + i % 2 * 290, 6 + i / 2 * 24, Int16Range_TextChanged);

            var competencies = AddPage("Kompetenzen");
            competencies.Controls.Add(new Label { Text = "Werte der gewählten Trainerstufe", Location = new Point(6, 9), AutoSize = true });
            foreach (CoachEnums.CompetencyKey key in Enum.GetValues(typeof(CoachEnums.CompetencyKey)))
                competencyInputs[(int)key] = AddInput(competencies, PlayerEnums.GetDescription(key), 6, 30 + (int)key * 24, UshortMaxNumber_TextChanged);

            var stocks = AddPage("Aktien");
            stocks.Controls.Add(new Label { Text = "Verein", Location = new Point(6, 9), AutoSize = true });
            stocks.Controls.Add(new Label { Text = "Stück", Location = new Point(250, 9), AutoSize = true });
            stocks.Controls.Add(new Label { Text = "Kurs", Location = new Point(340, 9), AutoSize = true });
            for (int slot = 0; slot < Coach.MaxStocks; slot++)
            {
                stockClubValues[slot] = new Label { Location = new Point(6, 33 + slot * 24), Size = new Size(238, 15) };
                stockSharesInputs[slot] = NumberBox(new Point(250, 30 + slot * 24), IntMaxNumber_TextChanged);
                stockPriceInputs[slot] = NumberBox(new Point(340, 30 + slot * 24), UshortMaxNumber_TextChanged);
                stocks.Controls.AddRange(new Control[] { stockClubValues[slot], stockSharesInputs[slot], stockPriceInputs[slot] });
            }

            var bets = AddPage("Meisterwetten");
            bets.Controls.Add(new Label { Text = "Meister", Location = new Point(180, 9), AutoSize = true });
            bets.Controls.Add(new Label { Text = "Einsatz", Location = new Point(390, 9), AutoSize = true });
            bets.Controls.Add(new Label { Text = "Quote", Location = new Point(480, 9), AutoSize = true });
            for (int i = 0; i < betChampionInputs.Length; i++)
            {
                // The champion lists start empty. RefreshValues fills each one with the clubs of
                // its country.
                betChampionInputs[i] = AddChoice(bets, PlayerEnums.GetDescription(LeagueSettings.LeagueCountries[i]), 30 + i * 24, new object[0]);
                betChampionInputs[i].Size = new Size(200, 21);
                betStakeInputs[i] = NumberBox(new Point(390, 30 + i * 24), IntMaxNumber_TextChanged);
                betOddsInputs[i] = NumberBox(new Point(480, 30 + i * 24), Int16Range_TextChanged);
                bets.Controls.AddRange(new Control[] { betStakeInputs[i], betOddsInputs[i] });
            }

            var friendlies = AddPage("Länderspiele");
            // Every country except Vacant can be a friendly opponent.
            object[] opponents = Enum.GetValues(typeof(PlayerEnums.Country)).Cast<PlayerEnums.Country>()
                .Where(c => c != PlayerEnums.Country.Vacant).Select(c => (object)new LeagueView.CountryItem(c)).ToArray();
            for (int i = 0; i < friendlyOpponentInputs.Length; i++)
            {
                friendlyOpponentInputs[i] = AddChoice(friendlies, "Freundschaftsspiel " + (i + 1), 6 + i * 24, opponents);
                friendlyOpponentInputs[i].Size = new Size(130, 21);
                friendlyHomeInputs[i] = new CheckBox { Text = "Heimspiel", Location = new Point(320, 6 + i * 24), AutoSize = true };
                friendlies.Controls.Add(friendlyHomeInputs[i]);
            }

            var national = AddPage("Nationaltrainer");
            var requestBox = new GroupBox { Text = "Posten anfragen", Location = new Point(6, 6), Size = new Size(320, 160) };
            // The request list leaves out Sonstige and Vacant and is sorted by the shown
            // description.
            nationalCountryInput = AddChoice(requestBox, "Land", 20, Enum.GetValues(typeof(PlayerEnums.Country)).Cast<PlayerEnums.Country>()
                .Where(c => c != PlayerEnums.Country.Sonstige && c != PlayerEnums.Country.Vacant)
                .OrderBy(c => PlayerEnums.GetDescription(c)).Select(c => (object)new LeagueView.CountryItem(c)).ToArray());
            nationalCountryInput.Size = new Size(130, 21);
            nationalCountryInput.SelectedIndexChanged += (s, e) => ShowNationalSquad();
            nationalSalaryInput = AddInput(requestBox, "Gehalt", 6, 47, IntMaxNumber_TextChanged);
            nationalBonusInput = AddInput(requestBox, "Prämie", 6, 71, IntMaxNumber_TextChanged);
            var requestButton = new Button { Text = "Anfragen", Location = new Point(180, 96), Size = new Size(130, 23), UseVisualStyleBackColor = true };
            requestButton.Click += (s, e) => RequestNationalPost();
            nationalStatus = new Label { Name = "NationalStatus", Location = new Point(6, 124), Size = new Size(308, 30) };
            requestBox.Controls.AddRange(new Control[] { requestButton, nationalStatus });
            nationalSquadList = new ListView
            {
                View = System.Windows.Forms.View.Details,
                FullRowSelect = true,
                CheckBoxes = true,
                Location = new Point(332, 12), Size = new Size(248, 296),
            };
            nationalSquadList.Columns.Add("Nationalmannschaft", 224);
            var squadButton = new Button { Text = "Kader speichern", Location = new Point(450, 314), Size = new Size(130, 23), UseVisualStyleBackColor = true };
            squadButton.Click += (s, e) => SaveNationalSquad();
            national.Controls.AddRange(new Control[] { requestBox, nationalSquadList, squadButton });

            saveButton = new Button { Name = "SaveBtn", Text = "Speichern", Location = new Point(500, 391), Size = new Size(114, 23), UseVisualStyleBackColor = true };
            saveButton.Click += (s, e) => Save();
            var reloadButton = new Button { Name = "ReloadBtn", Text = "Werte neuladen", Location = new Point(20, 391), Size = new Size(114, 23), UseVisualStyleBackColor = true };
            // Reload reads the same trainer index again, always with the OWN address type.
            reloadButton.Click += (s, e) => RefreshValues(PlayerEnums.AddressType.OWN, trainerIndex);
            status = new Label { Name = "Status", Location = new Point(140, 395), Size = new Size(354, 18) };
            Controls.AddRange(new Control[] { tabControl, saveButton, reloadButton, status });
            // Editing and saving stay disabled until a refresh finds the game running.
            tabControl.Enabled = saveButton.Enabled = false;
        }

        #region Building

        private TabPage AddPage(string text)
        {
            var page = new TabPage { Text = text, UseVisualStyleBackColor = true, Padding = new Padding(3) };
            tabControl.TabPages.Add(page);
            return page;
        }

        private TextBox NumberBox(Point location, EventHandler limit)
        {
            var input = new TextBox { Location = location, Size = new Size(80, 20), TextAlign = HorizontalAlignment.Right };
            // Only digits can be typed, and the limiter handler is attached to check the width of
            // the stored field.
            input.KeyPress += NumericOnly_KeyPress;
            input.TextChanged += limit;
            return input;
        }

        private TextBox AddInput(Control page, string label, int x, int y, EventHandler limit)
        {
            page.Controls.Add(new Label { Text = label, Location = new Point(x, y + 3), AutoSize = true });
            // The box sits 174 px right of its label. The label is placed 3 px lower to line up
            // with the box text.
            TextBox input = NumberBox(new Point(x + 174, y), limit);
            page.Controls.Add(input);
            return input;
        }

        private void AddNumber(Control page, ref int y, string label, Func<Coach, long> get, Action<Coach, long> set, EventHandler limit)
        {
            // Registering the box in numbers is what makes RefreshValues fill it and Save read it.
            numbers.Add(new Number { Input = AddInput(page, label, 6, y, limit), Get = get, Set = set });
            y += 24;
        }

        private static TextBox AddText(Control page, string label, int y, int maxLength)
        {
            page.Controls.Add(new Label { Text = label, Location = new Point(6, y + 3), AutoSize = true });
            // MaxLength caps typing only. WriteText cuts the stored bytes again to the field size.
            var input = new TextBox { Location = new Point(180, y), Size = new Size(130, 20), MaxLength = maxLength };
            page.Controls.Add(input);
            return input;
        }

        private static Label AddValue(Control page, string label, int y)
        {
            page.Controls.Add(new Label { Text = label, Location = new Point(6, y + 3), AutoSize = true });
            var value = new Label { Location = new Point(180, y + 3), Size = new Size(300, 15) };
            page.Controls.Add(value);
            return value;
        }

        private static ComboBox AddChoice(Control page, string label, int y, object[] items)
        {
            page.Controls.Add(new Label { Text = label, Location = new Point(6, y + 3), AutoSize = true });
            // DropDownList allows only listed items, so SelectedItem is always one of them or
            // null.
            var input = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(180, y), Size = new Size(80, 21) };
            input.Items.AddRange(items);
            page.Controls.Add(input);
            return input;
        }

        #endregion

        /// <summary>
        /// Evaluated on every access rather than cached.
        /// </summary>
        private FixedAddresses Fixed => FixedAddresses.For(Memory);

        #region Refresh

        /// <summary>Reads the trainer with the given index among the active ones.</summary>
        internal void RefreshValues(PlayerEnums.AddressType type, int trainerIndex)
        {
            // The index is stored before the running check, so the reload button uses it even when
            // this refresh clears the form.
            this.trainerIndex = trainerIndex;
            status.Text = "";
            FixedAddresses fixedAddresses = IsGameRunning(true) ? Fixed : null;
            tabControl.Enabled = saveButton.Enabled = fixedAddresses != null;
            // Without a running game the fields are cleared and coach is set to null, which makes
            // the other actions return early.
            if (fixedAddresses == null)
            {
                coach = null;
                ClearAllFields(tabControl);
                return;
            }
            coachController = new CoachController(Memory, processController.IsGog, type, trainerIndex);
            coach = coachController.Coach;
            // The id must be set before the address helpers below run, because all of them offset
            // by it.
            mitspielerId = CoachController.MitspielerIdOf(Memory, trainerIndex);
            coach.Achievements = new CoachAchievements();
            for (int i = 0; i < CoachAchievements.Offsets.Length; i++)
            {
                byte[] counter = Memory.ReadBytesAtAddress(AchievementAddress(fixedAddresses, i), 2);
                // A failed read counts as 0 instead of aborting the refresh.
                coach.Achievements.Set(i, counter == null ? (short)0 : BitConverter.ToInt16(counter, 0));
            }

            firstnameInput.Text = coach.Firstname;
            lastnameInput.Text = coach.Lastname;
            foreach (Number number in numbers)
            {
                number.Input.Text = number.Get(coach).ToString();
                // Setting Text raises TextChanged, so the limiter has already run. Save compares
                // against this text to find the numbers the user changed.
                number.Loaded = number.Input.Text;
            }
            winsValue.Text = coach.WinPercentage.ToString("0.0") + " %";
            // coach is already set here, so the SelectedIndexChanged handler can fill the
            // competencies of this level.
            levelInput.SelectedIndex = Math.Min((int)coach.Level, Coach.MaxLevel);
            // The difficulty's numeric value is used as the index into the 8 items.
            difficultyInput.SelectedIndex = (int)coach.Difficulty;
            difficultyLockedInput.Checked = coach.DifficultyLocked;
            vehicleInput.SelectedItem = coach.Vehicle;
            housingInput.SelectedItem = coach.Housing;
            extensionInput.Checked = coach.HasExtensionOption;
            releaseClauseInput.Checked = coach.HasReleaseClause;
            publishedInput.Checked = coach.IsReleaseClausePublished;

            List<ClubSquads.Entry> clubs = ClubSquads.Clubs(Memory, fixedAddresses);
            clubValue.Text = ClubName(clubs, coach.CurrentCountry, coach.CurrentClubId);
            nextClubValue.Text = ClubName(clubs, coach.CountryNextSeason, coach.ClubIdNextSeason);
            for (int i = 0; i < achievementInputs.Length; i++)
                achievementInputs[i].Text = coach.Achievements.Counters[i].ToString();
            for (int slot = 0; slot < Coach.MaxStocks; slot++)
            {
                Stock stock = coach.Stocks[slot];
                // Country Sonstige marks an empty slot, which shows a blank club name.
                stockClubValues[slot].Text = stock.Country == PlayerEnums.Country.Sonstige ? "" : ClubName(clubs, stock.Country, stock.ClubId);
                stockSharesInputs[slot].Text = stock.Shares.ToString();
                stockPriceInputs[slot].Text = stock.Price.ToString();
            }
            // This must run before the bet loop, because it fills ChampionTips and Friendlies,
            // which the loop reads.
            ReadBetsAndFriendlies(fixedAddresses);
            for (int i = 0; i < betChampionInputs.Length; i++)
            {
                ChampionTip tip = coach.ChampionTips[LeagueSettings.LeagueCountries[i]];
                betChampionInputs[i].Items.Clear();
                // The list is rebuilt from clubs of the tip's country, sorted by name. A tip whose
                // club is not listed selects null and shows empty.
                betChampionInputs[i].Items.AddRange(clubs.Where(c => c.Country == tip.Country).OrderBy(c => c.Name).Cast<object>().ToArray());
                betChampionInputs[i].SelectedItem = clubs.FirstOrDefault(c => c.Is(tip.Country, tip.ClubId));
                betStakeInputs[i].Text = tip.Stake.ToString();
                betOddsInputs[i].Text = tip.Odds.ToString();
            }
            foreach (NationalFriendly friendly in coach.Friendlies)
            {
                // An opponent not in the list, such as Vacant, gives null and leaves the box
                // without a selection.
                friendlyOpponentInputs[friendly.Index].SelectedItem = friendlyOpponentInputs[friendly.Index].Items.Cast<LeagueView.CountryItem>()
                    .FirstOrDefault(c => c.Country == friendly.Opponent);
                friendlyHomeInputs[friendly.Index].Checked = friendly.AtHome;
                // A friendly whose day has passed is played and stays as it is.
                friendlyOpponentInputs[friendly.Index].Enabled = friendlyHomeInputs[friendly.Index].Enabled = !friendly.IsLocked;
            }
            // The national tab is refilled for the newly loaded trainer, including a pending
            // request.
            ShowNationalSquad();
        }

        /// <summary>The trainer's champion bets, one per league country, and his three friendlies.</summary>
        private void ReadBetsAndFriendlies(FixedAddresses fixedAddresses)
        {
            for (int i = 0; i < LeagueSettings.LeagueCountries.Length; i++)
            {
                // A failed read gives a zero-filled entry, so the stake, odds and club id all read
                // as 0.
                byte[] entry = Memory.ReadBytesAtAddress(BetAddress(fixedAddresses, i), (int)Settings.CoachRecordBetStride) ?? new byte[Settings.CoachRecordBetStride];
                coach.ChampionTips[LeagueSettings.LeagueCountries[i]] = new ChampionTip
                {
                    Country = LeagueSettings.LeagueCountries[i],
                    Stake = BitConverter.ToInt32(entry, (int)BetStakeOffset),
                    Odds = BitConverter.ToInt16(entry, (int)BetOddsOffset),
                    ClubId = BitConverter.ToUInt16(entry, (int)Settings.CoachBetChampionOffset),
                };
            }
            GameCalendar calendar = GameCalendar.Read(Memory);
            // Without a calendar, today is null and no friendly is locked.
            DateTime? today = calendar == null ? null : calendar.Date(0);
            // Cleared so that repeated refreshes do not add the friendlies twice.
            coach.Friendlies.Clear();
            for (int i = 0; i < NationalFriendly.Days.Length; i++)
            {
                byte[] entry = Memory.ReadBytesAtAddress(FriendlyAddress(fixedAddresses, i), (int)FriendlyStride) ?? new byte[FriendlyStride];
                var friendly = new NationalFriendly
                {
                    Index = i,
                    Opponent = (PlayerEnums.Country)BitConverter.ToUInt16(entry, 0),
                    AtHome = BitConverter.ToUInt16(entry, (int)FriendlyHomeOffset) != 0,
                };
                // The days count from 0 like the calendar's day of the year.
                friendly.IsLocked = today.HasValue && today.Value.DayOfYear - 1 > friendly.Day;
                // Example: on day of year 40 the comparison uses 39, so a friendly on day 38 is
                // locked and one on day 39 stays editable. Locked friendlies are still added,
                // because Save filters them itself.
                coach.Friendlies.Add(friendly);
            }
        }

        private uint BetAddress(FixedAddresses fixedAddresses, int index)
        {
            // Table base, then this trainer's record (id times record stride), then the bet block,
            // then the entry. Index 2 lies two bet strides past the first entry.
            return fixedAddresses.Runtime(Memory, Settings.CoachRecordTableOffset) + (uint)mitspielerId * Settings.CoachRecordStride
                + Settings.CoachRecordBetOffset + (uint)index * Settings.CoachRecordBetStride;
        }

        private uint FriendlyAddress(FixedAddresses fixedAddresses, int index)
        {
            // The friendly block is addressed the same way. With FriendlyStride 6, index 2 starts
            // 12 bytes after the chosen offset.
            return fixedAddresses.Runtime(Memory, Settings.NationalFriendlyBlockOffset) + (uint)mitspielerId * Settings.NationalFriendlyBlockStride
                + Settings.NationalFriendlyChosenOffset + (uint)index * FriendlyStride;
        }

        /// <summary>A club by country and id, with the country when the game lists no such club.</summary>
        private static string ClubName(List<ClubSquads.Entry> clubs, PlayerEnums.Country country, byte clubId)
        {
            ClubSquads.Entry club = clubs.FirstOrDefault(c => c.Is(country, clubId));
            // An unlisted club shows, for example, "<country>, Verein 7". Country Sonstige shows
            // "keiner".
            return club != null ? club.Name : country == PlayerEnums.Country.Sonstige ? "keiner" : PlayerEnums.GetDescription(country) + ", Verein " + clubId;
        }

        private void ShowCompetencies()
        {
            // The selected index picks CompetencyLevels[i]. With no coach or no selection, every
            // box shows empty.
            CoachCompetencyLevel level = coach == null || levelInput.SelectedIndex < 0 ? null : coach.CompetencyLevels[levelInput.SelectedIndex];
            foreach (CoachEnums.CompetencyKey key in Enum.GetValues(typeof(CoachEnums.CompetencyKey)))
                competencyInputs[(int)key].Text = level == null ? "" : level.Get(key).ToString();
        }

        private uint AchievementAddress(FixedAddresses fixedAddresses, int index)
        {
            // Each counter has its own offset inside the trainer's achievement block.
            return fixedAddresses.Runtime(Memory, Settings.CoachAchievementsOffset) + (uint)mitspielerId * Settings.CoachAchievementsStride + CoachAchievements.Offsets[index];
        }

        private uint CompetencyAddress(FixedAddresses fixedAddresses, int level, CoachEnums.CompetencyKey key)
        {
            // Each competency is a 2-byte value, and the levels follow each other. With 5 keys,
            // level 2 and key 3 lie at (2 * 5 + 3) * 2 = 26 bytes into the trainer's block.
            return fixedAddresses.Runtime(Memory, Settings.CoachCompetencyRecordOffset) + (uint)mitspielerId * Settings.CoachCompetencyRecordStride
                + (uint)((level * competencyInputs.Length + (int)key) * 2);
        }

        #endregion

        #region Save

        /// <summary>Puts the inputs into the trainer and writes him to the game.</summary>
        private void Save()
        {
            // Fixed is read before the guard, and a null result also cancels the save.
            FixedAddresses fixedAddresses = Fixed;
            if (coach == null || !IsGameRunning(false) || fixedAddresses == null)
                return;
            coach.Firstname = NamePoolResolver.NormalizeLikeGame(firstnameInput.Text);
            coach.Lastname = NamePoolResolver.NormalizeLikeGame(lastnameInput.Text);
            // Only numbers the user changed go into the trainer, so a value shown capped stays as read.
            foreach (Number number in numbers)
                if (number.Input.Text != number.Loaded && long.TryParse(number.Input.Text, out long value))
                    number.Set(coach, value);
            // Math.Max turns the -1 of an empty selection into 0.
            coach.Level = (byte)Math.Max(0, levelInput.SelectedIndex);
            coach.Difficulty = (CoachEnums.Difficulty)Math.Max(0, difficultyInput.SelectedIndex);
            coach.DifficultyLocked = difficultyLockedInput.Checked;
            coach.Vehicle = (CoachEnums.VehiclePerk)vehicleInput.SelectedItem;
            coach.Housing = (CoachEnums.HousingPerk)housingInput.SelectedItem;
            coach.HasExtensionOption = extensionInput.Checked;
            coach.HasReleaseClause = releaseClauseInput.Checked;
            // Unticking the release clause also clears the published flag.
            coach.IsReleaseClausePublished = publishedInput.Checked && releaseClauseInput.Checked;

            // The names are cut to their stored sizes minus one, so the last byte stays NUL.
            WriteText(AddressKey.FIRSTNAME, coach.Firstname, Coach.FirstnameSize);
            WriteText(AddressKey.LAST_NAME, coach.Lastname, Coach.LastnameSize);
            // Byte fields go out as one-byte arrays, and the others use BitConverter at the width
            // of their model property. All of them use shift 0.
            Write(AddressKey.AGE, 0, new[] { coach.Age });
            Write(AddressKey.LEVEL, 0, new[] { coach.Level });
            Write(AddressKey.DIFFICULTY, 0, new[] { coach.DifficultyByte });
            Write(AddressKey.RELEASE_CLAUSE, 0, new[] { coach.ReleaseClause });
            Write(AddressKey.GAMES, 0, BitConverter.GetBytes(coach.Games));
            Write(AddressKey.WINS, 0, BitConverter.GetBytes(coach.Wins));
            Write(AddressKey.SEASON_GOAL, 0, BitConverter.GetBytes((ushort)coach.SeasonGoal));
            Write(AddressKey.CONTRACT_DURATION, 0, BitConverter.GetBytes(coach.ContractYearsLeft));
            Write(AddressKey.EXTEND_OPTION, 0, BitConverter.GetBytes(coach.ExtensionOption));
            // The shown trust is turned into its base by the model, and the base is what goes to
            // memory.
            Write(AddressKey.TRUST, 0, BitConverter.GetBytes(coach.BoardTrustBase));
            Write(AddressKey.PERKS, 0, BitConverter.GetBytes(coach.Perks));
            Write(AddressKey.WEALTH, 0, BitConverter.GetBytes(coach.Wealth));
            Write(AddressKey.SALARY, 0, BitConverter.GetBytes(coach.Salary));
            Write(AddressKey.POINT_BONUS, 0, BitConverter.GetBytes(coach.PointBonus));
            Write(AddressKey.PER_TROPHY_ROUND, 0, BitConverter.GetBytes(coach.CupRoundBonus));
            Write(AddressKey.PER_TITLE, 0, BitConverter.GetBytes(coach.TitleBonus));
            Write(AddressKey.ACHIEVED_BONUS, 0, BitConverter.GetBytes(coach.SeasonGoalBonus));
            for (int slot = 0; slot < Coach.MaxStocks; slot++)
            {
                Stock stock = coach.Stocks[slot];
                // Text that does not parse keeps the model value. Each slot is written either way.
                if (int.TryParse(stockSharesInputs[slot].Text, out int shares))
                    stock.Shares = shares;
                if (ushort.TryParse(stockPriceInputs[slot].Text, out ushort price))
                    stock.Price = price;
                // Each slot's fields are shifted by 16 bytes per slot, so slot 3 lies 48 bytes
                // after slot 0.
                Write(AddressKey.STOCK_SHARES, slot * CoachStockStride, BitConverter.GetBytes(stock.Shares));
                Write(AddressKey.STOCK_PRICE, slot * CoachStockStride, BitConverter.GetBytes(stock.Price));
            }
            // Only counters whose text parses as a short are written, and the others keep their
            // memory value.
            for (int i = 0; i < achievementInputs.Length; i++)
                if (short.TryParse(achievementInputs[i].Text, out short counter))
                {
                    coach.Achievements.Set(i, counter);
                    Memory.WriteBytesAtAddress(AchievementAddress(fixedAddresses, i), BitConverter.GetBytes(counter));
                }
            // Only the competencies of the selected level are written, and the other levels in
            // memory stay as they are.
            if (levelInput.SelectedIndex >= 0)
                foreach (CoachEnums.CompetencyKey key in Enum.GetValues(typeof(CoachEnums.CompetencyKey)))
                    if (ushort.TryParse(competencyInputs[(int)key].Text, out ushort value))
                    {
                        coach.CompetencyLevels[levelInput.SelectedIndex].Set(key, value);
                        Memory.WriteBytesAtAddress(CompetencyAddress(fixedAddresses, levelInput.SelectedIndex, key), BitConverter.GetBytes(value));
                    }
            // Every bet entry is rewritten on each save, including tips the user did not touch.
            for (int i = 0; i < betChampionInputs.Length; i++)
            {
                ChampionTip tip = coach.ChampionTips[LeagueSettings.LeagueCountries[i]];
                // The champion changes only when a club is selected. An empty box keeps the club
                // id that was read.
                if (betChampionInputs[i].SelectedItem is ClubSquads.Entry champion)
                    tip.ClubId = champion.Id;
                if (int.TryParse(betStakeInputs[i].Text, out int stake))
                    tip.Stake = stake;
                if (short.TryParse(betOddsInputs[i].Text, out short odds))
                    tip.Odds = odds;
                uint bet = BetAddress(fixedAddresses, i);
                Memory.WriteBytesAtAddress(bet + BetStakeOffset, BitConverter.GetBytes(tip.Stake));
                Memory.WriteBytesAtAddress(bet + BetOddsOffset, BitConverter.GetBytes(tip.Odds));
                Memory.WriteBytesAtAddress(bet + Settings.CoachBetChampionOffset, BitConverter.GetBytes(tip.ClubId));
            }
            // Locked friendlies are neither taken from the inputs nor written.
            foreach (NationalFriendly friendly in coach.Friendlies.Where(f => !f.IsLocked))
            {
                if (friendlyOpponentInputs[friendly.Index].SelectedItem is LeagueView.CountryItem opponent)
                    friendly.Opponent = opponent.Country;
                friendly.AtHome = friendlyHomeInputs[friendly.Index].Checked;
                uint address = FriendlyAddress(fixedAddresses, friendly.Index);
                Memory.WriteBytesAtAddress(address, BitConverter.GetBytes((ushort)friendly.Opponent));
                // The home flag is stored as a ushort, 1 for home and 0 for away.
                Memory.WriteBytesAtAddress(address + FriendlyHomeOffset, BitConverter.GetBytes((ushort)(friendly.AtHome ? 1 : 0)));
            }
            Logger.Info("Trainer " + coach.Firstname + " " + coach.Lastname + " gespeichert.");
            // The refresh reads back what was written, and it also clears the status. That is why
            // "Gespeichert." is set after it.
            RefreshValues(PlayerEnums.AddressType.OWN, trainerIndex);
            status.Text = "Gespeichert.";
        }

        /// <summary>The stock slots' distance, as CoachController reads them.</summary>
        private const int CoachStockStride = 16;

        /// <summary>
        /// A field's address in the string scheme, as CoachController reads it: the own club's
        /// working copy from the club pointer, the trainer's offset and the field's preset.
        /// </summary>
        private uint Address(AddressKey key, int shift)
        {
            // The club pointer is read anew on each write. The table index follows
            // processController.IsGog: 1 when it is set, 0 otherwise.
            byte[] pointer = Memory.ReadBytesAtAddress(Memory.ModuleBase + Convert.ToUInt32(Settings.ClubAddress[processController.IsGog ? 1 : 0], 16), 4);
            // A failed pointer read makes the base "0", so only the offsets are summed.
            string baseAddress = pointer == null ? "0" : BitConverter.ToUInt32(pointer, 0).ToString("X");
            // The shift is turned into hex so that SumHex can add it. Slot 3's shift of 48 becomes
            // "30".
            return Convert.ToUInt32(Tools.SumHex(baseAddress, coach.Offset, coach.Addresses[key], shift.ToString("X")), 16);
        }

        private void Write(AddressKey key, int shift, byte[] bytes)
        {
            Memory.WriteBytesAtAddress(Address(key, shift), bytes);
        }

        /// <summary>Latin-1 text padded with NULs to the stored size.</summary>
        private void WriteText(AddressKey key, string text, int size)
        {
            // The new array is zero-filled, so every byte after the text stays NUL.
            byte[] bytes = new byte[size];
            byte[] textBytes = Latin1.GetBytes(text ?? "");
            // At most size - 1 bytes are copied. With size 15, a 20-character name keeps 14 bytes
            // and a closing NUL.
            Array.Copy(textBytes, bytes, Math.Min(textBytes.Length, size - 1));
            Write(key, 0, bytes);
        }

        #endregion

        #region National coach

        private PlayerEnums.Country? NationalCountry =>
            nationalCountryInput.SelectedItem is LeagueView.CountryItem item ? item.Country : (PlayerEnums.Country?)null;

        /// <summary>
        /// The chosen country's squad, ticked, then the other players of that nationality, and
        /// whether a request for this trainer still waits.
        /// </summary>
        private void ShowNationalSquad()
        {
            FixedAddresses fixedAddresses = coach != null && IsGameRunning(true) ? Fixed : null;
            nationalSquadList.Items.Clear();
            PlayerEnums.Country? country = NationalCountry;
            if (country.HasValue)
            {
                // The squad's players come first and are ticked. The other players of that
                // nationality follow, unticked. Each row's Tag keeps the member for saving.
                List<ushort> ids = NationalSquads.SquadIds(Memory, fixedAddresses, country.Value);
                foreach (NationalSquads.Member member in NationalSquads.Members(Memory, fixedAddresses, ids)
                    .Concat(NationalSquads.PlayersOfNationality(Memory, fixedAddresses, country.Value).Where(p => !ids.Contains(p.Id))))
                    nationalSquadList.Items.Add(new ListViewItem(member.Text) { Tag = member, Checked = ids.Contains(member.Id) });
            }
            // Shows whether a request for this trainer's Mitspieler id is still waiting.
            PlayerEnums.Country? pending = fixedAddresses == null ? null : new NationalCoachInjector(Memory).PendingCountry(mitspielerId);
            nationalStatus.Text = pending.HasValue ? "Angefragt: " + PlayerEnums.GetDescription(pending.Value) + ". Das Spiel vergibt den Posten bei seinen nächsten Angeboten." : "";
        }

        private void RequestNationalPost()
        {
            PlayerEnums.Country? country = NationalCountry;
            if (coach == null || !country.HasValue || !IsGameRunning(false))
                return;
            // Text that does not parse leaves salary or bonus at 0, and the request still goes
            // out.
            int.TryParse(nationalSalaryInput.Text, out int salary);
            int.TryParse(nationalBonusInput.Text, out int bonus);
            // A false result means the request could not be placed, and the status says so.
            if (!new NationalCoachInjector(Memory).Request(mitspielerId, country.Value, salary, bonus))
            {
                nationalStatus.Text = "Nationaltrainer-Posten lassen sich in dieser Spielversion nicht anfragen.";
                return;
            }
            // The refill shows the request that is now pending.
            ShowNationalSquad();
        }

        /// <summary>Writes the ticked players as the chosen country's squad and shows it again.</summary>
        private void SaveNationalSquad()
        {
            PlayerEnums.Country? country = NationalCountry;
            if (coach == null || !country.HasValue || !IsGameRunning(false))
                return;
            // The members in the ticked rows' Tags become the country's squad.
            NationalSquads.WriteResult result = NationalSquads.Write(Memory, Fixed, country.Value,
                nationalSquadList.CheckedItems.Cast<ListViewItem>().Select(i => (NationalSquads.Member)i.Tag).ToList());
            // The list is refilled first, because ShowNationalSquad overwrites the status. The
            // result message set below would otherwise be lost.
            ShowNationalSquad();
            switch (result)
            {
                case NationalSquads.WriteResult.Written:
                    nationalStatus.Text = "Kader gespeichert.";
                    break;
                case NationalSquads.WriteResult.Fetched:
                    nationalStatus.Text = "Das Spiel hat die Nationalmannschaft gerade geladen, der Kader lässt sich jetzt nicht ändern.";
                    break;
                case NationalSquads.WriteResult.TooMany:
                    // TooMany means more players were ticked than the squad capacity allows.
                    nationalStatus.Text = "Höchstens " + Settings.NationalTeamSquadCapacity + " Spieler im Kader.";
                    break;
                default:
                    // Any other result means squads cannot be written in this game version.
                    nationalStatus.Text = "Nationalkader lassen sich in dieser Spielversion nicht ändern.";
                    break;
            }
        }

        #endregion
    }
}
