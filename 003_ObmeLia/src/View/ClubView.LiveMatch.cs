/*
 * Builds and drives the "Live-Spiel" tab of ClubView, which shows and edits the match currently
 * running for the displayed club. BuildLiveMatchTab creates the controls and wires their change
 * handlers; ShowLiveMatch finds the running match in game memory and loads its status, tactics,
 * overconfidence factors, substitutions and bench into the controls. showingLive is raised while
 * those controls are filled programmatically and is always lowered in a finally block.
 * ApplyLiveMatch writes back only the controls recorded in liveChanged and then empties that set,
 * so edits must be applied before the next ShowLiveMatch clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObmeLia.Controller;
using ObmeLia.Model;

namespace ObmeLia.View
{
    public partial class ClubView : EntityView
    {
        private static readonly string[] StatisticsNames =
        {
            "Statistiken sind langweilig",
            "Rentner mit PC",
            "Chefstatistiker mit Großrechner",
        };
        /// <summary>
        /// Index 0 is Sunday, the same order as System.DayOfWeek.
        /// </summary>
        private static readonly string[] WeekDayNames = { "So", "Mo", "Di", "Mi", "Do", "Fr", "Sa" };
        /// <summary>
        /// Pairs a day number with its display text; ToString returns the text so a combo box shows
        /// it.
        /// </summary>
        private sealed class DayChoice
        {
            public int Day { get; set; }
            public string Text { get; set; }
            public override string ToString() { return Text; }
        }

        // ---- Tab "Live-Spiel" (in Code gebaut) ----

        private void BuildLiveMatchTab()
        {
            liveTab = new TabPage { Text = "Live-Spiel", UseVisualStyleBackColor = true, AutoScroll = true, Padding = new Padding(3) };

            liveStatusValue = new Label { AutoSize = false, Location = new System.Drawing.Point(9, 10), Size = new System.Drawing.Size(570, 16), Text = "" };

            // Taktik und Wechsel des laufenden Spiels
            liveTacticsBox = new GroupBox { Text = "Taktik im Spiel", Location = new System.Drawing.Point(6, 36), Size = new System.Drawing.Size(270, 128) };
            // Each choice list comes from the matching name array, so a selected index equals the
            // value written to memory.
            liveAttitudeInput = AddLiveChoice(liveTacticsBox, "Einstellung", 20, LiveMatch.AttitudeNames);
            liveHardnessInput = AddLiveChoice(liveTacticsBox, "Härte", 46, LiveMatch.HardnessNames);
            liveEffortInput = AddLiveChoice(liveTacticsBox, "Einsatz", 72, LiveMatch.EffortNames);
            // The value is parsed as a byte in ApplyLiveMatch, so text that is not a number from 0
            // to 255 is never written.
            liveSubstitutionsInput = AddInput(liveTacticsBox, "Wechsel bisher", 7, 110, 98, 40);
            liveSubstitutionsInput.KeyPress += NumericOnly_KeyPress;
            liveSubstitutionsInput.TextChanged += ByteMax255_TextChanged;
            foreach (ComboBox box in new ComboBox[] { liveAttitudeInput, liveHardnessInput, liveEffortInput })
            {
                box.SelectedIndexChanged += LiveInput_Changed;
            }
            // All tactic and factor controls feed the same LiveInput_Changed handler, which
            // ApplyLiveMatch relies on through liveChanged.
            liveSubstitutionsInput.TextChanged += LiveInput_Changed;

            liveFactorBox = new GroupBox { Text = "Überheblichkeit", Location = new System.Drawing.Point(6, 170), Size = new System.Drawing.Size(270, 76) };
            liveFactorInput = AddLiveChoice(liveFactorBox, "Eigene", 20, OverconfidenceRule.FactorNames);
            liveOpponentFactorInput = AddLiveChoice(liveFactorBox, "Gegner", 46, OverconfidenceRule.FactorNames);
            liveFactorInput.SelectedIndexChanged += LiveInput_Changed;
            liveOpponentFactorInput.SelectedIndexChanged += LiveInput_Changed;

            // Ersatzbank: 7 Plätze
            liveBenchBox = new GroupBox { Text = "Ersatzbank", Location = new System.Drawing.Point(282, 36), Size = new System.Drawing.Size(298, 210) };
            // One numbered label and drop-down per bench place, rows 26 px apart from y 20, so
            // place 7 sits at y 176 inside the 210 px high box.
            for (int i = 0; i < LiveMatch.BenchSize; i++)
            {
                AddLabel(liveBenchBox, string.Format("{0}.", i + 1), 7, 20 + i * 26);
                liveBenchInputs[i] = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(30, 20 + i * 26), Size = new System.Drawing.Size(260, 21) };
                liveBenchInputs[i].SelectedIndexChanged += LiveBench_Changed;
                liveBenchBox.Controls.Add(liveBenchInputs[i]);
            }

            liveTab.Controls.AddRange(new Control[] { liveStatusValue, liveTacticsBox, liveFactorBox, liveBenchBox });
            ClubTabControl.Controls.Add(liveTab);
        }

        private void ShowLiveMatch()
        {
            // A match is only looked up when a club is loaded and the game is running; otherwise
            // null is passed, which disables the edit boxes.
            bool inMatch = club != null && IsGameRunning(true);
            ShowLiveMatch(inMatch ? LiveMatch.Find(Memory, FixedAddresses.For(Memory), club.Country, club.Id) : null);
        }

        private void ShowLiveMatch(LiveMatch match)
        {
            // Pending edits are dropped first so they cannot be written into a different or absent
            // match.
            liveChanged.Clear();
            liveMatch = match;
            FixedAddresses fixedAddresses = match != null ? FixedAddresses.For(Memory) : null;
            bool inMatch = liveMatch != null;
            liveTacticsBox.Enabled = liveFactorBox.Enabled = liveBenchBox.Enabled = inMatch;

            // The finally block resets the flag on the early return and on exceptions as well.
            showingLive = true;
            try
            {
                if (!inMatch)
                {
                    liveStatusValue.Text = "Kein laufendes Spiel";
                    // Clearing DataSource empties the bench drop-downs while no match runs.
                    foreach (ComboBox box in liveBenchInputs) { box.DataSource = null; }
                    return;
                }

                // Gegner: Name aus der Vereinsliste, sonst Land und Nummer
                List<ClubSquads.Entry> squads = ClubSquads.Clubs(Memory, fixedAddresses);
                KeyValuePair<PlayerEnums.Country, ushort> opponent = liveMatch.Opponent;
                // If no club in the list matches, the opponent is shown as country and number, for
                // example "Germany 12".
                string opponentName = squads.FirstOrDefault(c => c.Is(opponent.Key, opponent.Value))?.Name
                    ?? string.Format("{0} {1}", opponent.Key, opponent.Value);
                // Produces text like "67. Minute, 2:1 gegen Club"; away matches use "bei" instead
                // of "gegen".
                liveStatusValue.Text = string.Format("{0}. Minute, {1}:{2} {3} {4}",
                    liveMatch.Minute, liveMatch.HomeGoals, liveMatch.AwayGoals, liveMatch.IsHome ? "gegen" : "bei", opponentName);

                // Taktik, Überheblichkeit und Wechsel des laufenden Spiels
                liveAttitudeInput.SelectedIndex = Math.Min(liveMatch.Attitude, (byte)(LiveMatch.AttitudeNames.Length - 1));
                // Memory values beyond a name list are clamped to its last entry so SelectedIndex
                // stays valid; with five names a stored 9 selects index 4.
                liveHardnessInput.SelectedIndex = Math.Min(liveMatch.Hardness, (byte)(LiveMatch.HardnessNames.Length - 1));
                liveEffortInput.SelectedIndex = Math.Min(liveMatch.Effort, (byte)(LiveMatch.EffortNames.Length - 1));
                liveSubstitutionsInput.Text = liveMatch.Substitutions.ToString();
                // The signed factor is clamped to 0..255 before lookup; a value missing from
                // Factors gives IndexOf -1, which leaves the box without selection.
                liveFactorInput.SelectedIndex = Array.IndexOf(OverconfidenceRule.Factors,
                    (byte)Math.Max((short)0, Math.Min(liveMatch.Factor, (short)255)));
                liveOpponentFactorInput.SelectedIndex = Array.IndexOf(OverconfidenceRule.Factors,
                    (byte)Math.Max((short)0, Math.Min(liveMatch.OpponentFactor, (short)255)));

                // Bank: Kandidaten aus dem eigenen Kader, dazu die schon auf den Plätzen stehenden Spieler
                ClubSquads.Entry ownSquad = squads.FirstOrDefault(c => c.Is(club.Country, club.Id));
                // If the own club is missing from the list, candidates come from an empty squad.
                List<ushort> squad = ownSquad != null ? ClubSquads.SquadIds(Memory, fixedAddresses, ownSquad, true) : new List<ushort>();
                ushort[] bench = liveMatch.Bench;
                List<ushort> benchCandidates = liveMatch.BenchCandidates(squad);
                // Union adds current bench players (non-zero ids) to the candidates without
                // duplicates, so players already on the bench stay selectable.
                liveBenchMembers = NationalSquads.Members(Memory, fixedAddresses, benchCandidates.Union(bench.Where(id => id != 0)));
                FillBenchPlaces(bench, null);
            }
            finally
            {
                showingLive = false;
            }
        }

        private void ApplyLiveMatch()
        {
            // Without a match or without edits nothing is written.
            if (liveMatch == null || liveChanged.Count == 0) { return; }

            // Each value is written only if its control was edited and has a selection; untouched
            // values in memory stay as they are.
            if (liveChanged.Contains(liveAttitudeInput) && liveAttitudeInput.SelectedIndex >= 0)
            {
                liveMatch.Attitude = (byte)liveAttitudeInput.SelectedIndex;
            }
            if (liveChanged.Contains(liveHardnessInput) && liveHardnessInput.SelectedIndex >= 0)
            {
                liveMatch.Hardness = (byte)liveHardnessInput.SelectedIndex;
            }
            if (liveChanged.Contains(liveEffortInput) && liveEffortInput.SelectedIndex >= 0)
            {
                liveMatch.Effort = (byte)liveEffortInput.SelectedIndex;
            }
            if (liveChanged.Contains(liveFactorInput) && liveFactorInput.SelectedIndex >= 0)
            {
                // Factors are written as the value at the chosen index, while the tactic fields
                // above store the index itself.
                liveMatch.Factor = OverconfidenceRule.Factors[liveFactorInput.SelectedIndex];
            }
            if (liveChanged.Contains(liveOpponentFactorInput) && liveOpponentFactorInput.SelectedIndex >= 0)
            {
                liveMatch.OpponentFactor = OverconfidenceRule.Factors[liveOpponentFactorInput.SelectedIndex];
            }
            byte substitutions;
            // Empty, non-numeric or above-255 text fails TryParse and leaves the stored count
            // unchanged.
            if (liveChanged.Contains(liveSubstitutionsInput) && byte.TryParse(liveSubstitutionsInput.Text, out substitutions))
            {
                liveMatch.Substitutions = substitutions;
            }
            // An edit to any bench place rewrites the whole bench.
            if (liveBenchInputs.Any(liveChanged.Contains))
            {
                HashSet<ushort> seen = new HashSet<ushort>();
                // Empty places and id 0 become 0, and a player chosen twice keeps only his first
                // place: selections 5, 5, none, 8 give 5, 0, 0, 8.
                ushort[] bench = liveBenchInputs
                    .Select(c => c.SelectedValue is ushort id && id != 0 && seen.Add(id) ? id : (ushort)0)
                    .ToArray();
                liveMatch.WriteBench(bench);
            }

            // Emptied after writing so the next call only writes new edits.
            liveChanged.Clear();
        }
    }
}
