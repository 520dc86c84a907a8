/*
 * Shows the game's league tables and the European Cup entries of countries without a league, and
 * writes edits back into the game's memory. RefreshValues reads the leagues, the season phase and
 * the cup countries into fields and then refills both tabs. Selecting a league or a table row
 * redraws through ShowLeague and ShowSelection. UpdateButtons then enables the controls the phase
 * and the selection allow. A new order exists only in the list view until ApplyOrder writes it.
 * Licence edits are written as soon as a control changes, and the showing flag keeps these writes
 * from firing while a row is merely being displayed.
 */
using AnstossTrainer.Shared;
using ObmeLia.Controller;
using ObmeLia.Model;
using ObmeLia.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ObmeLia.View
{
    /// <summary>
    /// League tables whose order and licence state can be written back to the game, and the
    /// champion and cup winner of countries without a league for the next European Cup.
    /// </summary>
    public class LeagueView : EntityView
    {
        private readonly TabControl tabControl;
        private readonly Button reloadButton;

        // Leagues
        private readonly ComboBox leagueInput;
        private readonly Label leagueStatus;
        private readonly ListView tableList;
        private readonly Button upButton, downButton, applyOrderButton;
        private readonly CheckBox licenceRefusedInput;
        private readonly ComboBox deductionInput;
        /// <summary>
        /// Tables read by the last RefreshValues, in the same order as the entries of leagueInput,
        /// so a combo index is also an index into this list.
        /// </summary>
        private List<LeagueTable> leagues = new List<LeagueTable>();
        /// <summary>
        /// Season phase from the last refresh. It decides whether ordering and cup assignment are
        /// enabled.
        /// </summary>
        private LeagueTables.SeasonPhase phase;
        /// <summary>
        /// Set while ShowSelection loads a row into the licence controls, so that their change
        /// events do not write back to memory.
        /// </summary>
        private bool showing;

        // European Cup
        private readonly ComboBox cupCountryInput, championInput, cupWinnerInput;
        private readonly Button cupApplyButton;
        private readonly Label seasonStatus, cupStatus;
        /// <summary>
        /// Teams of each country without a league, keyed by country. Filled on refresh and looked
        /// up by CupTeams.
        /// </summary>
        private Dictionary<PlayerEnums.Country, List<EuropeanCupEntries.Team>>
            cupCountries = new Dictionary<PlayerEnums.Country, List<EuropeanCupEntries.Team>>();

        /// <summary>
        /// Rows of simulated tables below list position 10 get the same background colour that
        /// PlayerView uses for amateurs.
        /// </summary>
        internal static readonly Color BracketBackColor = PlayerView.AmateurBackColor;

        /// <summary>
        /// Passed unchanged to EuropeanCupEntries.Countries on each refresh. It may be null.
        /// </summary>
        internal uint? CupClubRecords { get; set; }

        public LeagueView(ProcessMemory memory, ProcessController controller) : base(memory, controller)
        {
            Name = "LeagueView";
            Size = new Size(630, 423);
            Font = new Font("Microsoft Sans Serif", 8.25F);
            BackgroundImage = Resources.TabControl;

            tabControl = new TabControl { Name = "MainTabControl", Location = new Point(20, 13), Size = new Size(594, 372) };

            // Leagues
            var leaguesPage = new TabPage { Text = "Tabellen", UseVisualStyleBackColor = true, Padding = new Padding(3) };
            var cupPage = new TabPage { Text = "Europapokal", UseVisualStyleBackColor = true, Padding = new Padding(3) };
            tabControl.TabPages.AddRange(new[] { leaguesPage, cupPage });

            leaguesPage.Controls.Add(new Label { Text = "Liga", Location = new Point(6, 11), AutoSize = true });
            leagueInput = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(48, 8), Size = new Size(230, 21),
            };
            // Every change of league redraws the table with no row selected.
            leagueInput.SelectedIndexChanged += (s, e) => ShowLeague(null);
            leagueStatus = new Label { Name = "LeagueStatus", Location = new Point(290, 11), Size = new Size(290, 15) };

            tableList = new ListView
            {
                View = System.Windows.Forms.View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false,
                Location = new Point(6, 36), Size = new Size(420, 304),
            };
            // Column titles and widths are parallel arrays. Only the club name column is
            // left-aligned.
            string[] columns = { "Pl.", "Verein", "Sp.", "S", "U", "N", "Tore", "Pkt." };
            int[] widths = { 30, 150, 32, 28, 28, 28, 50, 38 };
            for (int i = 0; i < columns.Length; i++)
                tableList.Columns.Add(columns[i], widths[i],
                    i == 1 ? HorizontalAlignment.Left : HorizontalAlignment.Right);
            tableList.SelectedIndexChanged += (s, e) => ShowSelection();

            var orderBox = new GroupBox { Text = "Endstand", Location = new Point(432, 36), Size = new Size(148, 108) };
            upButton = new Button { Text = "Nach oben", Location = new Point(10, 20), Size = new Size(128, 23), UseVisualStyleBackColor = true };
            downButton = new Button { Text = "Nach unten", Location = new Point(10, 47), Size = new Size(128, 23), UseVisualStyleBackColor = true };
            applyOrderButton = new Button { Text = "Reihenfolge festlegen", Location = new Point(10, 76), Size = new Size(128, 23), UseVisualStyleBackColor = true };
            // Moving rows only reorders the list view. Memory is written only by applyOrderButton.
            upButton.Click += (s, e) => MoveSelection(-1);
            downButton.Click += (s, e) => MoveSelection(+1);
            applyOrderButton.Click += (s, e) => ApplyOrder();
            orderBox.Controls.AddRange(new Control[] { upButton, downButton, applyOrderButton });

            var licenceBox = new GroupBox { Text = "Lizenz", Location = new Point(432, 150), Size = new Size(148, 76) };
            licenceRefusedInput = new CheckBox { Text = "Lizenz verweigert", Location = new Point(10, 20), AutoSize = true };
            // Both licence controls write immediately on change. ShowSelection suppresses this
            // while it loads values.
            licenceRefusedInput.CheckedChanged += (s, e) => WriteLicence();
            licenceBox.Controls.Add(new Label { Text = "Punktabzug", Location = new Point(10, 49), AutoSize = true });
            deductionInput = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(76, 46), Size = new Size(62, 21),
            };
            deductionInput.Items.AddRange(ClubView.DeductionChoices());
            deductionInput.SelectedIndexChanged += (s, e) => WriteLicence();
            licenceBox.Controls.AddRange(new Control[] { licenceRefusedInput, deductionInput });

            leaguesPage.Controls.AddRange(new Control[] { leagueInput, leagueStatus, tableList, orderBox, licenceBox });

            // European Cup
            var seasonBox = new GroupBox
            {
                Text = "Saison", Location = new Point(6, 6), Size = new Size(574, 46),
            };
            seasonStatus = new Label { Name = "SeasonStatus", Location = new Point(10, 20), Size = new Size(554, 18) };
            seasonBox.Controls.Add(seasonStatus);

            var cupBox = new GroupBox { Text = "Länder ohne Liga", Location = new Point(6, 58), Size = new Size(320, 160) };
            cupCountryInput = AddChoice(cupBox, "Land", 20);
            championInput = AddChoice(cupBox, "Meister", 47);
            cupWinnerInput = AddChoice(cupBox, "Pokalsieger", 74);
            cupApplyButton = new Button { Text = "Übernehmen", Location = new Point(105, 101), Size = new Size(205, 23), UseVisualStyleBackColor = true };
            cupStatus = new Label { Name = "CupStatus", Location = new Point(7, 128), Size = new Size(306, 28) };
            cupCountryInput.SelectedIndexChanged += (s, e) => ShowCupCountry();
            cupApplyButton.Click += (s, e) => ApplyCupTitles();
            cupBox.Controls.AddRange(new Control[] { cupApplyButton, cupStatus });

            cupPage.Controls.AddRange(new Control[] { seasonBox, cupBox });

            reloadButton = new Button { Name = "ReloadBtn", Text = "Werte neuladen", Location = new Point(20, 391), Size = new Size(114, 23), UseVisualStyleBackColor = true };
            reloadButton.Click += (s, e) => RefreshValues();

            Controls.AddRange(new Control[] { reloadButton, tabControl });
            // No data has been read yet, so there is no league, no selected row and no cup
            // country, and every edit control starts disabled.
            UpdateButtons();
        }

        /// <summary>
        /// Adds a label and a drop-down list to box at height y, with the label 3 pixels lower so
        /// its text lines up with the combo.
        /// </summary>
        private static ComboBox AddChoice(Control box, string label, int y)
        {
            box.Controls.Add(new Label { AutoSize = true, Location = new Point(7, y + 3), Text = label });
            var input = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(105, y), Size = new Size(205, 21),
            };
            box.Controls.Add(input);
            return input;
        }

        /// <summary>
        /// Looked up again from Memory on each access rather than cached.
        /// </summary>
        private FixedAddresses Fixed => FixedAddresses.For(Memory);

        #region Refresh

        /// <summary>
        /// Reloads all data from the game and rebuilds both tabs, keeping the chosen league index
        /// and cup country where they still exist.
        /// </summary>
        internal void RefreshValues()
        {
            // Both selections are captured before the combos are cleared, because clearing
            // discards them.
            int selectedLeague = leagueInput.SelectedIndex;
            CountryItem selectedCountry = cupCountryInput.SelectedItem as CountryItem;

            // When no game is running, null addresses are passed on and the phase becomes Unknown.
            FixedAddresses fixedAddresses = IsGameRunning(true) ? Fixed : null;
            leagues = LeagueTables.ReadAll(Memory, fixedAddresses);
            phase = fixedAddresses == null ? LeagueTables.SeasonPhase.Unknown : LeagueTables.Phase(Memory, fixedAddresses);
            cupCountries = EuropeanCupEntries.Countries(Memory, fixedAddresses, CupClubRecords);

            leagueInput.Items.Clear();
            foreach (LeagueTable league in leagues)
                leagueInput.Items.Add(PlayerEnums.GetDescription(league.Country) + " – " + league.Name);
            // Setting SelectedIndex raises SelectedIndexChanged, which redraws the table. An empty
            // combo raises no event, so ShowLeague is called directly to clear the view.
            if (leagueInput.Items.Count > 0)
                leagueInput.SelectedIndex = selectedLeague >= 0 && selectedLeague < leagueInput.Items.Count ? selectedLeague : 0;
            else
                ShowLeague(null);

            seasonStatus.Text = SeasonText(phase, fixedAddresses == null ? null : HalfWeek(fixedAddresses));

            cupCountryInput.Items.Clear();
            // Countries are listed alphabetically by their description.
            foreach (PlayerEnums.Country country in cupCountries.Keys.OrderBy(c => PlayerEnums.GetDescription(c)))
                cupCountryInput.Items.Add(new CountryItem(country));
            // The items are new CountryItem objects, so the earlier choice is found again by
            // comparing Country values, not references.
            CountryItem keep = cupCountryInput.Items.Cast<CountryItem>()
                .FirstOrDefault(c => selectedCountry != null && c.Country == selectedCountry.Country);
            if (keep != null)
                cupCountryInput.SelectedItem = keep;
            else if (cupCountryInput.Items.Count > 0)
                cupCountryInput.SelectedIndex = 0;
            else
                ShowCupCountry();
        }

        /// <summary>The running half-week count, from the runtime block.</summary>
        private short? HalfWeek(FixedAddresses fixedAddresses)
        {
            // Reads two bytes at the half-week offset of the runtime block and interprets them as
            // a signed 16-bit value in machine byte order. A failed read yields null.
            byte[] bytes = Memory.ReadBytesAtAddress(fixedAddresses.Runtime(Memory, Settings.HalfWeekOffset), 2);
            return bytes == null ? null : (short?)BitConverter.ToInt16(bytes, 0);
        }

        /// <summary>
        /// Builds the status line for the season phase. halfWeek is used only before the cup draw.
        /// </summary>
        internal static string SeasonText(LeagueTables.SeasonPhase phase, short? halfWeek)
        {
            switch (phase)
            {
                case LeagueTables.SeasonPhase.BeforeCupDraw:
                    // Half-weeks remaining until the draw, rounded up to whole weeks by the +1 and
                    // integer division. If the draw half-week were 20 and halfWeek 15, this gives
                    // (20-15+1)/2 = 3, which reads "in etwa 3 Wochen". At 19 it gives 1, which
                    // reads "in dieser Woche". A null halfWeek counts as 0.
                    int weeks = (Settings.HalfWeekCupDraw - halfWeek.GetValueOrDefault() + 1) / 2;
                    return "Europapokal noch nicht ausgelost, die Auslosung ist "
                        + (weeks <= 1 ? "in dieser Woche." : string.Format("in etwa {0} Wochen.", weeks));
                case LeagueTables.SeasonPhase.Running:
                    return "Europapokal ist ausgelost. Meister und Pokalsieger lassen sich erst "
                        + "nach dem nächsten Saisonstart wieder ändern.";
                case LeagueTables.SeasonPhase.SeasonOver:
                    return "Saison ist beendet. Der nächste Saisonstart lost Meister und Pokalsieger neu aus.";
                default:
                    return "Kein Spiel verbunden.";
            }
        }

        #endregion

        #region Leagues

        /// <summary>
        /// The table chosen in leagueInput, or null when nothing is selected or the index lies
        /// outside leagues.
        /// </summary>
        private LeagueTable League
        {
            get
            {
                if (leagueInput.SelectedIndex < 0 || leagueInput.SelectedIndex >= leagues.Count)
                    return null;
                return leagues[leagueInput.SelectedIndex];
            }
        }

        /// <summary>A simulated league may only be ordered while the season runs.</summary>
        private bool CanOrder => League?.Mode == LeagueMode.Simulated
            && (phase == LeagueTables.SeasonPhase.BeforeCupDraw || phase == LeagueTables.SeasonPhase.Running);

        /// <summary>How the league's table comes about.</summary>
        internal static string ModeText(LeagueTable league)
        {
            // No league gives an empty status text.
            if (league == null)
                return "";
            switch (league.Mode)
            {
                case LeagueMode.Simulated:
                    return "Ergebnisse beim Saisonstart ausgewürfelt";
                case LeagueMode.SimulatedInactive:
                    return "ausgewürfelt, ohne Auf- und Abstieg";
                case LeagueMode.NoResults:
                    return "ohne Spiele, Reihenfolge der Vereinsliste";
                // Played and any other mode show how many of the matchdays have been played.
                default:
                    return string.Format("gespielt, {0} von {1} Spieltagen",
                        league.Played, league.Matchdays);
            }
        }

        /// <summary>
        /// Rebuilds the list from league.Standings(), numbering places from 1 in that order. It
        /// selects the row with list position selectPosition, or no row when that is null or not
        /// found.
        /// </summary>
        private void ShowLeague(int? selectPosition)
        {
            LeagueTable league = League;
            leagueStatus.Text = ModeText(league);

            tableList.BeginUpdate();
            tableList.Items.Clear();
            if (league != null)
            {
                int place = 1;
                foreach (LeagueTableRow row in league.Standings())
                {
                    // The row is kept in Tag, because SelectedRow, ShownOrder and WriteLicence
                    // read it back from the item.
                    var item = new ListViewItem(place++.ToString()) { Tag = row };
                    item.SubItems.Add(row.Name);
                    item.SubItems.Add(row.Games.ToString());
                    item.SubItems.Add(row.Wins.ToString());
                    item.SubItems.Add(row.Draws.ToString());
                    item.SubItems.Add(row.Losses.ToString());
                    item.SubItems.Add(row.GoalsFor + ":" + row.GoalsAgainst);
                    item.SubItems.Add(row.Points.ToString());

                    // Only simulated tables get their first places painted.
                    if ((league.Mode == LeagueMode.Simulated || league.Mode == LeagueMode.SimulatedInactive)
                        && row.ListPosition < 10)
                        item.BackColor = BracketBackColor;
                    // Clubs whose licence is refused are greyed out.
                    if (row.LicenceRefused)
                        item.ForeColor = Color.Gray;
                    tableList.Items.Add(item);
                    if (row.ListPosition == selectPosition)
                        item.Selected = true;
                }
            }
            tableList.EndUpdate();
            // Loads the licence controls for the new selection, or clears them, and updates the
            // buttons.
            ShowSelection();
        }

        /// <summary>
        /// The row behind the single selected item, or null when nothing is selected.
        /// </summary>
        private LeagueTableRow SelectedRow =>
            tableList.SelectedItems.Count == 1 ? tableList.SelectedItems[0].Tag as LeagueTableRow : null;

        private void ShowSelection()
        {
            LeagueTableRow row = SelectedRow;
            // The try/finally guarantees the flag is reset even if setting a control throws, so
            // later licence edits are not silently ignored.
            showing = true;
            try
            {
                licenceRefusedInput.Checked = row != null && row.LicenceRefused;
                // The low two bits of the licence byte are the index of the deduction choice.
                deductionInput.SelectedIndex = row == null ? -1 : row.Licence & 3;
            }
            finally
            {
                showing = false;
            }
            UpdateButtons();
        }

        /// <summary>
        /// Enables controls from the current phase, league mode and selections. It must run after
        /// any of these change.
        /// </summary>
        private void UpdateButtons()
        {
            int index = tableList.SelectedIndices.Count == 1 ? tableList.SelectedIndices[0] : -1;
            // Up is disabled on the first row and down on the last row, so MoveSelection never
            // goes out of bounds from the buttons.
            upButton.Enabled = CanOrder && index > 0;
            downButton.Enabled = CanOrder && index >= 0 && index < tableList.Items.Count - 1;
            applyOrderButton.Enabled = CanOrder;

            // Licence edits are only offered for played and simulated leagues, and only with a row
            // selected.
            bool licenceWritable = SelectedRow != null
                && (League?.Mode == LeagueMode.Played || League?.Mode == LeagueMode.Simulated);
            licenceRefusedInput.Enabled = licenceWritable;
            deductionInput.Enabled = licenceWritable;

            // Champion and cup winner can only be chosen before the cup draw, and only with a
            // country selected.
            bool beforeDraw = (phase == LeagueTables.SeasonPhase.BeforeCupDraw)
                && cupCountryInput.SelectedItem != null;
            championInput.Enabled = cupWinnerInput.Enabled = cupApplyButton.Enabled = beforeDraw;
        }

        /// <summary>Moves the selected row within the shown standing.</summary>
        private void MoveSelection(int by)
        {
            // Needs exactly one selected row. A move past either end does nothing.
            if (tableList.SelectedIndices.Count != 1)
                return;
            int index = tableList.SelectedIndices[0];
            int target = index + by;
            if (target < 0 || target >= tableList.Items.Count)
                return;
            // The item is removed and re-inserted at target, then every place number is rewritten.
            // For example, moving index 2 by -1 puts that row at index 1, showing place 2.
            ListViewItem item = tableList.Items[index];
            tableList.Items.RemoveAt(index);
            tableList.Items.Insert(target, item);
            for (int i = 0; i < tableList.Items.Count; i++)
                tableList.Items[i].Text = (i + 1).ToString();
            item.Selected = true;
            item.EnsureVisible();
            UpdateButtons();
        }

        /// <summary>The list positions of the shown standing, from first place to last.</summary>
        internal List<int> ShownOrder()
        {
            return tableList.Items.Cast<ListViewItem>()
                .Select(item => ((LeagueTableRow)item.Tag).ListPosition).ToList();
        }

        private void ApplyOrder()
        {
            // Checks CanOrder again, because the phase or league may have changed since the button
            // was enabled.
            LeagueTable league = League;
            if (league == null || !CanOrder)
                return;
            // Remembered before the redraw so the same club stays selected afterwards.
            int? selectPosition = SelectedRow?.ListPosition;
            // Redraws only when the write succeeded. Otherwise the edited order stays on screen.
            if (LeagueTables.WriteOrder(Memory, Fixed, league, ShownOrder()))
                ShowLeague(selectPosition);
        }

        /// <summary>Writes the licence state of the selected club at once.</summary>
        private void WriteLicence()
        {
            // Ignored while ShowSelection is loading values, without a selected row, or while no
            // deduction is chosen.
            LeagueTable league = League;
            LeagueTableRow row = SelectedRow;
            if (showing || league == null || row == null || deductionInput.SelectedIndex < 0)
                return;
            // Keeps bits 2 to 6 of the old byte, sets bit 7 for a refused licence, and puts the
            // deduction index in bits 0 and 1. For example, old byte 5 with refusal and deduction
            // 2 gives (5 & 124) | 128 | 2 = 134.
            byte licence = (byte)((row.Licence & 124)
                | (licenceRefusedInput.Checked ? 128 : 0)
                | deductionInput.SelectedIndex);
            // An unchanged value is not written.
            if (licence == row.Licence)
                return;
            if (!LeagueTables.WriteLicence(Memory, Fixed, league.Country, row.ClubId, licence))
                return;
            // Stores the written byte in the table's cached licences by list position, then
            // redraws with the same row selected.
            league.Licences[row.ListPosition] = licence;
            ShowLeague(row.ListPosition);
        }

        #endregion

        #region European Cup

        /// <summary>
        /// The teams of the selected cup country. When none is selected or the country is unknown,
        /// it returns an empty list rather than null.
        /// </summary>
        private List<EuropeanCupEntries.Team> CupTeams
        {
            get
            {
                return cupCountryInput.SelectedItem is CountryItem item
                    && cupCountries.TryGetValue(item.Country, out List<EuropeanCupEntries.Team> teams)
                        ? teams
                        : new List<EuropeanCupEntries.Team>();
            }
        }

        /// <summary>
        /// Fills both title combos with the same teams, then selects the club that currently holds
        /// each title in memory. Holders are read only while a game is running. With no holder, or
        /// no matching team, nothing is selected.
        /// </summary>
        private void ShowCupCountry()
        {
            List<EuropeanCupEntries.Team> teams = CupTeams;
            foreach (EuropeanCupEntries.Title title in new[]
                { EuropeanCupEntries.Title.Champion, EuropeanCupEntries.Title.CupWinner })
            {
                ComboBox input = title == EuropeanCupEntries.Title.Champion ? championInput : cupWinnerInput;
                input.Items.Clear();
                input.Items.AddRange(teams.Cast<object>().ToArray());

                CountryItem country = cupCountryInput.SelectedItem as CountryItem;
                short? holder = country == null || !IsGameRunning(true)
                    ? null
                    : EuropeanCupEntries.Holder(Memory, Fixed, country.Country, title);
                // A null holder matches no team, which leaves the combo empty.
                input.SelectedItem = teams.FirstOrDefault(t => t.Index == holder);
            }
            // Clears any earlier result message. ApplyCupTitles therefore sets its own message
            // only after calling this method.
            cupStatus.Text = "";
            UpdateButtons();
        }

        /// <summary>
        /// Writes both titles for the selected country. It needs two different clubs.
        /// </summary>
        private void ApplyCupTitles()
        {
            CountryItem country = cupCountryInput.SelectedItem as CountryItem;
            if (country == null
                || !(championInput.SelectedItem is EuropeanCupEntries.Team champion)
                || !(cupWinnerInput.SelectedItem is EuropeanCupEntries.Team cupWinner))
                return;
            if (champion.Index == cupWinner.Index)
            {
                cupStatus.Text = "Meister und Pokalsieger müssen verschiedene Vereine sein.";
                return;
            }

            FixedAddresses fixedAddresses = Fixed;
            // The cup winner is written only if the champion assignment did not return a negative
            // result. A negative result from either call is reported as a cup that has already
            // been drawn.
            int result = EuropeanCupEntries.Assign(Memory, fixedAddresses, country.Country,
                EuropeanCupEntries.Title.Champion, champion.Index);
            if (result >= 0)
                result = EuropeanCupEntries.Assign(Memory, fixedAddresses, country.Country,
                    EuropeanCupEntries.Title.CupWinner, cupWinner.Index);
            // Rereads the holders from memory, so the combos show what was actually stored.
            ShowCupCountry();
            cupStatus.Text = result < 0
                ? "Nicht übernommen: Der Europapokal ist schon ausgelost."
                : "Übernommen: " + champion.Name + " ist Meister, " + cupWinner.Name + " Pokalsieger.";
        }

        #endregion

        /// <summary>A country as an entry of the country list.</summary>
        internal sealed class CountryItem
        {
            public PlayerEnums.Country Country { get; }

            public CountryItem(PlayerEnums.Country country)
            {
                Country = country;
            }

            public override string ToString() => PlayerEnums.GetDescription(Country);
        }
    }
}
