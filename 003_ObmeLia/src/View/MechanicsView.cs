/*
 * A three-tab WinForms panel that switches patches and helpers in the running game's memory on and
 * off, shows their current state and asks the game for a job offer for one trainer. Each control's
 * handler passes the new value to a helper object; if the helper refuses, the handler sets the
 * control back. The `showing` flag makes handlers return early while the code itself sets
 * controls, so reading state never writes it back. RefreshValues must run while the game is
 * running before the league tab and the job offer box work: it loads the league and the club list,
 * and then the trainer, country and club lists fill in that order. When the view is disposed, the
 * helpers are disposed and the patches set from here are switched off, but league changes stay in
 * the game.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObmeLia.Controller;
using ObmeLia.Model;
using AnstossTrainer.Shared;

namespace ObmeLia.View
{
    public class MechanicsView : EntityView
    {
        private readonly TabControl tabControl;
        private readonly Button reloadButton;

        private readonly Label noticeLabel;
        private readonly CheckBox quizHelpInput, interviewDisplayInput, interviewFixInput,
            goalLimitInput, speechDisplayInput;

        private readonly GroupBox jobOfferBox;
        private readonly ComboBox jobOfferTrainerInput, jobOfferCountryInput, jobOfferClubInput,
            overconfidenceOwnInput, overconfidenceOpponentInput,
            weeklyLimitInput;
        private readonly CheckBox clubLimitInput;
        private readonly GroupBox bonusCountryBox;
        private readonly CheckBox dismissalsInput;
        private readonly Label leagueStatus;
        private readonly Button jobOfferButton;
        private readonly Label jobOfferStatus;

        private readonly QuizHelper quizHelper;
        private readonly InterviewEffectsDisplay interviewDisplay;
        private readonly InterviewEffectsFix interviewFix;
        private readonly GoalLimitPatch goalLimitPatch;
        private readonly OverconfidenceRule overconfidenceRule;
        private readonly SpeechEffectsDisplay speechDisplay;
        private readonly AppointmentLocks appointmentLocks;
        /// <summary>
        /// The selected trainer's data; null unless the game is running and the club list is
        /// loaded. While it is null the job offer box stays disabled.
        /// </summary>
        private Coach coach;
        /// <summary>
        /// Key of the trainer chosen for the job offer. It is passed to CoachController and
        /// MitspielerIdOf.
        /// </summary>
        private int trainerIndex;
        private LeagueSettings league;
        private LeagueController leagueController;
        /// <summary>
        /// Every club, read on each refresh while the game runs, and null otherwise. A null list
        /// empties the club combo and keeps coach from loading.
        /// </summary>
        private BindingList<Club> allClubs;

        /// <summary>
        /// True while code, not the user, sets control values. The memory-writing handlers and
        /// SaveLeague return at once while it is set.
        /// </summary>
        private bool showing;
        /// <summary>
        /// Each flag is true only while the matching patch was switched on from this view and is
        /// still on. The Disposed handler uses them, so a patch that was already on when the view
        /// opened is left on.
        /// </summary>
        private bool goalLimitLifted, interviewFixApplied, clubLimitLifted;
        /// <summary>
        /// Replaced by SetTrainers. The speech display lambda reads this field each time it runs,
        /// so it always sees the current list.
        /// </summary>
        private List<KeyValuePair<int, Coach>> trainers = new List<KeyValuePair<int, Coach>>();
        /// <summary>
        /// The label sits 3 pixels lower than y so its text lines up with a combo box placed at the
        /// same y.
        /// </summary>
        private static Label AddLabel(Control box, string text, int x, int y)
        {
            Label label = new Label { AutoSize = true, Location = new Point(x, y + 3), Text = text };
            box.Controls.Add(label);
            return label;
        }

        /// <summary>Beschriftung + Dropdown einer Zeile.</summary>
        private static ComboBox AddChoice(Control box, string label, int y) =>
            AddChoice(box, label, y, ComboBoxStyle.DropDownList);

        /// <summary>
        /// Puts the label at x 7 and the combo at x 115 on row y. An editable DropDown also gets
        /// autocomplete from its own items, so a club can be found by typing part of its name.
        /// </summary>
        private static ComboBox AddChoice(Control box, string label, int y, ComboBoxStyle style)
        {
            AddLabel(box, label, 7, y);
            ComboBox combo = new ComboBox { DropDownStyle = style, Location = new Point(115, y), Size = new Size(150, 21) };
            if (style == ComboBoxStyle.DropDown)
            {
                combo.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                combo.AutoCompleteSource = AutoCompleteSource.ListItems;
            }
            box.Controls.Add(combo);
            return combo;
        }
        /// <summary>
        /// Builds all three tabs. The helpers are created first because the handlers capture them.
        /// Building the view writes nothing to the game: combo start indices are set before their
        /// handlers are attached.
        /// </summary>
        public MechanicsView(ProcessMemory memory, ProcessController controller) : base(memory, controller)
        {
            Name = "MechanicsView";
            Size = new Size(630, 423);
            Font = new Font("Microsoft Sans Serif", 8.25f);
            BackgroundImage = Properties.Resources.TabControl;

            quizHelper = new QuizHelper(Memory);
            interviewDisplay = new InterviewEffectsDisplay(Memory);
            interviewFix = new InterviewEffectsFix(Memory);
            goalLimitPatch = new GoalLimitPatch(Memory);
            overconfidenceRule = new OverconfidenceRule(Memory);
            appointmentLocks = new AppointmentLocks(Memory);
            // Supplies country and club id of each trainer with a club; trainers with club id 0
            // are skipped.
            speechDisplay = new SpeechEffectsDisplay(Memory, () => trainers
                .Where(t => t.Value != null && t.Value.CurrentClubId != 0)
                .Select(t => new KeyValuePair<PlayerEnums.Country, ushort>(t.Value.CurrentCountry, t.Value.CurrentClubId))
                .ToList());

            tabControl = new TabControl { Name = "MainTabControl", Location = new Point(20, 13), Size = new Size(594, 372) };

            TabPage general = new TabPage { Text = "Allgemein", UseVisualStyleBackColor = true, AutoScroll = true, Padding = new Padding(3) };
            tabControl.TabPages.Add(general);
            GroupBox school = new GroupBox { Text = "Fortbildung", Location = new Point(6, 6), Size = new Size(272, 46) };
            quizHelpInput = new CheckBox { Text = "Quiz: richtige Antwort markieren", Location = new Point(10, 20), AutoSize = true };
            // The quiz helper has no showing guard and no failure path; it just follows the box.
            quizHelpInput.CheckedChanged += (s, e) => { quizHelper.Enabled = quizHelpInput.Checked; };
            school.Controls.Add(quizHelpInput);
            GroupBox interviews = new GroupBox { Text = "Interviews", Location = new Point(6, 58), Size = new Size(272, 68) };
            interviewDisplayInput = new CheckBox { Text = "Wirkung der Antworten anzeigen", Location = new Point(10, 20), AutoSize = true };
            interviewDisplayInput.CheckedChanged += (s, e) => { interviewDisplay.Enabled = interviewDisplayInput.Checked; };
            interviewFixInput = new CheckBox { Text = "Wirkung der Antworten anwenden", Location = new Point(10, 43), AutoSize = true };
            interviewFixInput.CheckedChanged += (s, e) =>
            {
                // Skipped while RefreshValues is showing the state it read, so a read value is not
                // written back.
                if (showing) return;
                // If the patch cannot be enabled, the box is unchecked here with handlers still
                // active. That raises this handler again with false, which calls SetEnabled(false)
                // before the flag is cleared.
                if (!interviewFix.SetEnabled(interviewFixInput.Checked))
                    interviewFixInput.Checked = false;
                // The flag follows the box's final state, so it is true only if enabling worked.
                interviewFixApplied = interviewFixInput.Checked;
            };
            interviews.Controls.AddRange(new Control[] { interviewDisplayInput, interviewFixInput });
            GroupBox engine = new GroupBox { Text = "Spielengine", Location = new Point(6, 132), Size = new Size(272, 46) };
            goalLimitInput = new CheckBox { Text = "Torgrenzen aufheben", Location = new Point(10, 20), AutoSize = true };
            goalLimitInput.CheckedChanged += (s, e) =>
            {
                if (showing) return;
                // Same pattern as the interview fix: a refused change unchecks the box and
                // re-enters this handler with false.
                if (!goalLimitPatch.SetEnabled(goalLimitInput.Checked))
                    goalLimitInput.Checked = false;
                goalLimitLifted = goalLimitInput.Checked;
            };
            engine.Controls.Add(goalLimitInput);
            GroupBox overconfidence = new GroupBox { Text = "Überheblichkeit", Location = new Point(6, 184), Size = new Size(272, 76) };
            overconfidenceOwnInput = AddChoice(overconfidence, "Eigene Teams", 20);
            overconfidenceOpponentInput = AddChoice(overconfidence, "Deren Gegner", 47);
            foreach (ComboBox rule in new ComboBox[] { overconfidenceOwnInput, overconfidenceOpponentInput })
            {
                // Both combos offer the same rule names. The start index is set before the handler
                // is attached, so filling them does not call SetRule.
                rule.Items.AddRange(OverconfidenceRule.RuleNames.Cast<object>().ToArray());
                rule.SelectedIndex = 0;
                rule.SelectedIndexChanged += (s, e) => ApplyOverconfidenceRule();
            }
            GroupBox speechAnalysis = new GroupBox { Text = "Mannschaftssitzung", Location = new Point(284, 184), Size = new Size(272, 76) };
            speechDisplayInput = new CheckBox { Text = "Wirkung der Ansprachen anzeigen", Location = new Point(10, 20), AutoSize = true };
            // No showing guard here. If enabling fails, unchecking re-enters the handler and
            // passes false to SetEnabled.
            speechDisplayInput.CheckedChanged += (s, e) =>
            {
                if (!speechDisplay.SetEnabled(speechDisplayInput.Checked))
                    speechDisplayInput.Checked = false;
            };
            speechAnalysis.Controls.Add(speechDisplayInput);
            jobOfferBox = new GroupBox { Text = "Jobangebot anfordern", Location = new Point(284, 6), Size = new Size(272, 172) };
            jobOfferTrainerInput = AddChoice(jobOfferBox, "Trainer", 20);
            jobOfferCountryInput = AddChoice(jobOfferBox, "Land", 47);
            // The club combo is editable so a club can be picked by typing its name.
            jobOfferClubInput = AddChoice(jobOfferBox, "Verein", 74, ComboBoxStyle.DropDown);
            jobOfferButton = new Button { Text = "Beim nächsten Tagesabschluss anbieten", Location = new Point(7, 101), Size = new Size(258, 23), UseVisualStyleBackColor = true };
            jobOfferStatus = new Label { Location = new Point(7, 128), Size = new Size(258, 40), Text = "" };
            jobOfferBox.Controls.AddRange(new Control[] { jobOfferButton, jobOfferStatus });

            // Changes cascade: a new trainer reloads the countries, and a new country reloads the
            // clubs.
            jobOfferTrainerInput.SelectedIndexChanged += (s, e) => LoadJobOfferTrainer();
            jobOfferCountryInput.SelectedIndexChanged += (s, e) => PopulateJobOfferClubCombo();
            jobOfferButton.Click += (s, e) => RequestJobOffer();
            // It stays disabled until PopulateJobOfferCountryCombo finds a loaded coach and a game
            // version the injector supports.
            jobOfferBox.Enabled = false;
            GroupBox notice = new GroupBox { Text = "Hinweis", Location = new Point(6, 266), Size = new Size(550, 46) };
            noticeLabel = new Label { Name = "NoticeLabel", AutoSize = true, Location = new Point(7, 21),
                Text = "Diese Funktionen wirken nur, solange ELRIRIX-Trainer und Spiel laufen." };
            notice.Controls.Add(noticeLabel);
            general.Controls.AddRange(new Control[] { school, interviews, engine, overconfidence, jobOfferBox, speechAnalysis, notice });

            TabPage appointments = new TabPage { Text = "Termine", UseVisualStyleBackColor = true, AutoScroll = true, Padding = new Padding(3) };
            tabControl.TabPages.Add(appointments);
            GroupBox schedule = new GroupBox { Text = "Terminsperren", Location = new Point(6, 6), Size = new Size(550, 76) };
            AddLabel(schedule, "Verhandlungen je Woche", 7, 20);
            weeklyLimitInput = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(160, 20), Size = new Size(200, 21) };
            weeklyLimitInput.Items.AddRange(AppointmentLocks.WeeklyModeNames.Cast<object>().ToArray());
            // The index is set before the handler is attached, so the initial value writes
            // nothing.
            weeklyLimitInput.SelectedIndex = 0;
            weeklyLimitInput.SelectedIndexChanged += (s, e) =>
            {
                if (showing) return;
                // The combo index is passed straight through as the mode byte. If the write is
                // refused, the combo returns to 0 with handlers suppressed, so no second write of
                // mode 0 is made.
                if (!appointmentLocks.SetWeeklyMode((byte)weeklyLimitInput.SelectedIndex))
                    ShowWithoutHandlers(() => weeklyLimitInput.SelectedIndex = 0);
            };
            clubLimitInput = new CheckBox { Text = "Höchstens 3 Termine je abgebendem Verein aufheben", Location = new Point(10, 49), AutoSize = true };
            clubLimitInput.CheckedChanged += (s, e) =>
            {
                if (showing) return;
                // A refused change unchecks the box without raising the handler again, and the
                // flag is then false.
                if (!appointmentLocks.SetClubLimitLifted(clubLimitInput.Checked))
                    ShowWithoutHandlers(() => clubLimitInput.Checked = false);
                clubLimitLifted = clubLimitInput.Checked;
            };
            schedule.Controls.AddRange(new Control[] { weeklyLimitInput, clubLimitInput });
            appointments.Controls.Add(schedule);

            // Bonus countries and dismissals are written at once, like every switch here, but
            // stay in the game when the view closes.
            TabPage leagueSettings = new TabPage { Text = "Ligen", UseVisualStyleBackColor = true, AutoScroll = true, Padding = new Padding(3) };
            tabControl.TabPages.Add(leagueSettings);
            // Its contents are rebuilt by ShowLeagueSettings each time the league is loaded.
            bonusCountryBox = new GroupBox { Text = "Zusatzländer", Location = new Point(6, 6), Size = new Size(272, 150) };
            GroupBox coaches = new GroupBox { Text = "Trainer", Location = new Point(284, 6), Size = new Size(272, 46) };
            dismissalsInput = new CheckBox { Text = "Entlassungen", Location = new Point(10, 20), AutoSize = true };
            // Writes the whole league through SaveLeague, which does nothing while showing is set
            // or no league is loaded.
            dismissalsInput.CheckedChanged += (s, e) => SaveLeague();
            coaches.Controls.Add(dismissalsInput);
            leagueStatus = new Label { Name = "LeagueStatus", Location = new Point(6, 162), Size = new Size(550, 60), Text = "" };
            leagueSettings.Controls.AddRange(new Control[] { bonusCountryBox, coaches, leagueStatus });

            reloadButton = new Button { Name = "ReloadBtn", Text = "Werte neuladen", Location = new Point(20, 391), Size = new Size(114, 23), UseVisualStyleBackColor = true };
            reloadButton.Click += (s, e) => RefreshValues();
            Controls.AddRange(new Control[] { reloadButton, tabControl });

            // Each patch is undone only if it is still active. Interview fix, goal limit and club
            // limit are undone only when their flags show they were switched on here. The
            // overconfidence rule and the weekly mode are reset whenever their combos are not at
            // index 0.
            Disposed += (s, e) =>
            {
                quizHelper.Dispose();
                interviewDisplay.Dispose();
                speechDisplay.Dispose();
                if (interviewFixApplied)
                    interviewFix.SetEnabled(false);
                if (goalLimitLifted)
                    goalLimitPatch.SetEnabled(false);
                if (overconfidenceOwnInput.SelectedIndex > 0 || overconfidenceOpponentInput.SelectedIndex > 0)
                    overconfidenceRule.SetRule(0, 0);
                if (weeklyLimitInput.SelectedIndex > 0)
                    appointmentLocks.SetWeeklyMode(0);
                if (clubLimitLifted)
                    appointmentLocks.SetClubLimitLifted(false);
            };
        }
        /// <summary>
        /// Saves and restores the previous flag instead of clearing it, so a call made while
        /// showing is already set leaves it set. The finally block restores it even if the change
        /// throws.
        /// </summary>
        private void ShowWithoutHandlers(Action change)
        {
            bool previous = showing;
            showing = true;
            try { change(); }
            finally { showing = previous; }
        }

        /// <summary>
        /// Maps both combo indices to rule bytes with RuleValue and writes them together. If
        /// SetRule refuses, both combos go back to index 0 with handlers suppressed.
        /// </summary>
        private void ApplyOverconfidenceRule()
        {
            if (showing) return;
            if (overconfidenceRule.SetRule(
                OverconfidenceRule.RuleValue(overconfidenceOwnInput.SelectedIndex),
                OverconfidenceRule.RuleValue(overconfidenceOpponentInput.SelectedIndex))) return;
            showing = true;
            // The chained assignment sets the opponent combo first and then the own combo, both to
            // 0.
            try { overconfidenceOwnInput.SelectedIndex = overconfidenceOpponentInput.SelectedIndex = 0; }
            finally { showing = false; }
        }

        internal void SetTrainers(List<KeyValuePair<int, Coach>> activeTrainers)
        {
            // Auswahl merken, Liste setzen, Auswahl zurückholen,
            // statt die Auswahl auf den ersten Trainer zu springen.
            int? previous = jobOfferTrainerInput.SelectedValue as int?;
            trainers = activeTrainers;
            // Each combo entry pairs the trainer key, used as the value, with the name from
            // Trainer.TrainerName, used as the text.
            List<KeyValuePair<int, string>> known = activeTrainers
                .Select(t => new KeyValuePair<int, string>(t.Key, Trainer.TrainerName(t))).ToList();
            jobOfferTrainerInput.DataSource = known;
            jobOfferTrainerInput.DisplayMember = "Value";
            jobOfferTrainerInput.ValueMember = "Key";
            // Example: if key 2 was selected and the new keys are 0 and 2, key 2 is selected
            // again. If 2 is gone, the selection the binding made stays.
            if (previous.HasValue && known.Any(i => i.Key == previous.Value))
                jobOfferTrainerInput.SelectedValue = previous.Value;
        }

        /// <summary>
        /// Reads every patch state with showing set, so the handlers do not write the values back.
        /// Then it either clears the league and job offer data or reloads them.
        /// </summary>
        internal void RefreshValues()
        {
            bool running = IsGameRunning(true);
            showing = true;
            try
            {
                // With the game not running, every box is shown unchecked and every combo at index
                // 0.
                goalLimitInput.Checked = running && goalLimitPatch.IsEnabled;
                // A flag stays true only if the patch is still on. A patch found off, for example
                // after the game restarted, is not switched off again on dispose.
                goalLimitLifted &= goalLimitInput.Checked;
                interviewFixInput.Checked = running && interviewFix.IsEnabled;
                interviewFixApplied &= interviewFixInput.Checked;
                byte own = 0, opponent = 0;
                // own and opponent stay 0 when the game is not running. RuleIndex turns the stored
                // bytes into combo positions.
                if (running) overconfidenceRule.ReadRule(out own, out opponent);
                overconfidenceOwnInput.SelectedIndex = OverconfidenceRule.RuleIndex(own);
                overconfidenceOpponentInput.SelectedIndex = OverconfidenceRule.RuleIndex(opponent);
                byte weekly = running ? appointmentLocks.WeeklyMode : (byte)0;
                // A mode byte at or beyond the number of known mode names is shown as index 0
                // instead of an invalid index.
                weeklyLimitInput.SelectedIndex = weekly >= AppointmentLocks.WeeklyModeNames.Length ? 0 : weekly;
                clubLimitInput.Checked = running && appointmentLocks.IsClubLimitLifted;
                clubLimitLifted &= clubLimitInput.Checked;
            }
            finally { showing = false; }

            // With no game, ShowLeagueSettings empties the bonus country box and disables the
            // dismissals box because league is null.
            if (!running)
            {
                allClubs = null;
                league = null;
                leagueController = null;
                ShowLeagueSettings();
                coach = null;
                jobOfferBox.Enabled = false;
                return;
            }

            // The league is loaded before the clubs and the trainer, because the country list for
            // the job offer is built from it.
            LoadLeague();
            allClubs = new ClubController(Memory, processController.IsGog, PlayerEnums.AddressType.ALL, true).EntityList;
            LoadJobOfferTrainer();
        }

        /// <summary>
        /// A new controller is created on each call, so the settings shown are read fresh from
        /// memory.
        /// </summary>
        private void LoadLeague()
        {
            leagueController = new LeagueController(Memory, processController.IsGog, PlayerEnums.AddressType.OWN);
            league = leagueController.League;
            ShowLeagueSettings();
        }

        /// <summary>
        /// Rebuilds the tab with handlers suppressed. Setting dismissalsInput.Checked and creating
        /// the country boxes therefore saves nothing.
        /// </summary>
        private void ShowLeagueSettings()
        {
            ShowWithoutHandlers(() =>
            {
                dismissalsInput.Checked = league != null && league.WithDismissals;
                dismissalsInput.Enabled = league != null;
                bonusCountryBox.Controls.Clear();
                if (league == null)
                    return;
                // Each checkbox's Checked value is set in its initializer, before its handler is
                // attached.
                AddLabel(bonusCountryBox, "Hauptland: " + PlayerEnums.GetDescription(league.MainCountry), 7, 17);
                // Rows start at y 43 and step by 23, so the third bonus country sits at y 89.
                int y = 43;
                foreach (BonusCountry country in league.BonusCountries)
                {
                    CheckBox input = new CheckBox { Text = PlayerEnums.GetDescription(country.Country), Location = new Point(10, y), AutoSize = true, Checked = country.IsActive };
                    input.CheckedChanged += (s, e) =>
                    {
                        // Each handler captures its own BonusCountry object and changes it before
                        // SaveLeague writes the whole league.
                        country.IsActive = input.Checked;
                        SaveLeague();
                    };
                    bonusCountryBox.Controls.Add(input);
                    y += 23;
                }
            });
        }

        /// <summary>
        /// Writes dismissals and bonus countries, then reads them again: a refused country shows
        /// its state in the game again, and the job offer countries follow the new set.
        /// </summary>
        private void SaveLeague()
        {
            // The guard stops writes while controls are being filled and while no league is
            // loaded.
            if (showing || leagueController == null) return;
            // Bonus country flags are already on the league object, so only dismissals are copied
            // here.
            league.WithDismissals = dismissalsInput.Checked;
            // Save returns the countries it could not switch. The status shows one line per
            // refused country, with its blocked reason or, if there is none, a pointer to the log
            // file.
            List<PlayerEnums.Country> refused = leagueController.Save();
            leagueStatus.Text = string.Join(Environment.NewLine, refused.Select(c =>
                PlayerEnums.GetDescription(c) + " nicht umgeschaltet: " +
                (league.BonusCountries.First(b => b.Country == c).ToggleBlockedReason ?? "Details in der Logdatei.")).ToArray());
            // Reading back shows the game's actual state. PopulateJobOfferCountryCombo then offers
            // only the countries now active.
            LoadLeague();
            PopulateJobOfferCountryCombo();
        }

        private void LoadJobOfferTrainer()
        {
            // Uses the selected key, or the first trainer's key if nothing is selected, or 0 if
            // there are no trainers. Example: with no selection and keys 3 and 5, trainerIndex
            // becomes 3.
            trainerIndex = jobOfferTrainerInput.SelectedValue as int? ??
                           (trainers.Select(t => t.Key).DefaultIfEmpty(0).First());
            coachController = null;
            // The coach is loaded only after a refresh has read the club list and while the game
            // runs. Otherwise coach becomes null and the job offer box is disabled below.
            if (allClubs != null && IsGameRunning(true))
                coachController = new CoachController(Memory, processController.IsGog, PlayerEnums.AddressType.OWN, trainerIndex);
            coach = coachController == null ? null : coachController.Coach;
            PopulateJobOfferCountryCombo();
        }

        private void PopulateJobOfferCountryCombo()
        {
            PlayerEnums.Country? previous = jobOfferCountryInput.SelectedValue as PlayerEnums.Country?;
            // The main country comes first, then the active bonus countries. Distinct removes a
            // second copy of the main country.
            List<PlayerEnums.Country> countries = league == null
                ? new List<PlayerEnums.Country>()
                : new[] { league.MainCountry }.Concat(league.ActiveBonusCountries).Distinct().ToList();
            jobOfferCountryInput.DataSource = countries.Select(c => new
            {
                Value = c,
                Text = PlayerEnums.GetDescription(c)
            }).ToList();
            jobOfferCountryInput.DisplayMember = "Text";
            jobOfferCountryInput.ValueMember = "Value";
            // The earlier country is selected again only if it is still in the list.
            if (previous.HasValue && countries.Contains(previous.Value))
                jobOfferCountryInput.SelectedValue = previous.Value;
            // This runs on every trainer or league change, so the box is enabled or disabled to
            // match the current coach.
            jobOfferBox.Enabled = coach != null && new JobOfferInjector(Memory).IsSupported;
            PopulateJobOfferClubCombo();
        }

        private void PopulateJobOfferClubCombo()
        {
            PlayerEnums.Country? country = jobOfferCountryInput.SelectedValue as PlayerEnums.Country?;
            // Clubs of the chosen country, leaving out the coach's current club (matched by both
            // country and id). A club passes the eligibility check unless the check returns false,
            // so an unknown (null) result is kept. The list is sorted by club name.
            List<Club> clubs = !country.HasValue || allClubs == null
                ? new List<Club>()
                : allClubs.Where(c => c.Country == country.Value &&
                                       (coach == null || c.Country != coach.CurrentCountry || c.Id != coach.CurrentClubId) &&
                                       CoachController.IsEligibleNextSeasonClub(Memory, country.Value, c.Id) != false)
                    .OrderBy(c => c.ClubName).ToList();
            jobOfferClubInput.DataSource = clubs;
            jobOfferClubInput.DisplayMember = "ClubName";
            jobOfferClubInput.ValueMember = "Id";
        }

        private void RequestJobOffer()
        {
            // Nothing is sent unless a coach is loaded, a country is chosen and the club text
            // matches a listed Club item.
            if (coach == null || !(jobOfferCountryInput.SelectedValue is PlayerEnums.Country) ||
                !(jobOfferClubInput.SelectedItem is Club club))
                return;
            PlayerEnums.Country country = (PlayerEnums.Country)jobOfferCountryInput.SelectedValue;
            JobOfferInjector.RequestResult result = new JobOfferInjector(Memory)
                .Request(coach, CoachController.MitspielerIdOf(Memory, trainerIndex), country, club.Id);
            // The release clause is set only after a successful request and only when a coach
            // controller exists. Its outcome is added to the status message.
            bool clauseSet = result == JobOfferInjector.RequestResult.Requested &&
                             coachController != null && coachController.EnsureCanNegotiateOffers();
            jobOfferStatus.Text = JobOfferMessage(result, club.ClubName, clauseSet);
        }

        /// <summary>
        /// Turns each request result into the text shown under the button. Any result not listed
        /// gets the text that points to the log file.
        /// </summary>
        internal static string JobOfferMessage(JobOfferInjector.RequestResult result, string clubName, bool clauseSet = false)
        {
            switch (result)
            {
                case JobOfferInjector.RequestResult.Requested:
                    return clubName + " bietet beim nächsten Tagesabschluss einen Job an." +
                           (clauseSet ? " Freigabeklausel wurde dafür gesetzt." : "");
                case JobOfferInjector.RequestResult.NotEmployed:
                    return "Trainer ist vereinslos – das Spiel zeigt Angebote nur Trainern mit Verein.";
                case JobOfferInjector.RequestResult.ChangePending:
                    return "Wechsel zur nächsten Saison ist eingetragen – vorher „Kein Wechsel“ einstellen und speichern.";
                case JobOfferInjector.RequestResult.SameClub:
                    return "Das ist der aktuelle Verein des Trainers.";
                case JobOfferInjector.RequestResult.NotSupported:
                    return "Für diese Spielversion nicht verfügbar.";
                default:
                    return "Konnte im Spiel nicht vorbereitet werden, Details in der Logdatei.";
            }
        }
    }
}
