/*
 * Manages the club editor's requirement checkboxes, an appointment planner tab built in code, and
 * the live match bench pickers. Requirement and limit inputs are bound to the binding source, and
 * ShowRequirements copies the club's flags into the checkboxes. The planner reads an
 * AppointmentPlan from game memory and lists it. Cancel, move and add each go through the plan,
 * then reload it and redraw. The flags showingRequirements, showingAppointments, showingLive and
 * showingBlock are set during programmatic refreshes so the change handlers don't write back.
 * BuildAppointmentTab must run before ShowAppointments, because it creates every control that the
 * planner methods use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObmeLia.Controller;
using ObmeLia.Model;

namespace ObmeLia.View
{
  public partial class ClubView : EntityView
  {
    /// <summary>
    /// Each limit box is bound by property name as a string, so renaming a model property breaks
    /// the binding without a compile error. The final ShowRequirements call brings the checkboxes
    /// and enabled states in line with the bound club.
    /// </summary>
    private void BindAssociation()
    {
      spectatorLimitInput.DataBindings.Add("Text", bindingSource, "SpectatorLimit");
      debtLimitInput.DataBindings.Add("Text", bindingSource, "DebtLimit");
      salaryLimitInput.DataBindings.Add("Text", bindingSource, "SalaryLimit");
      transferSurplusInput.DataBindings.Add("Text", bindingSource, "TransferLimit");
      transferLimitInput.DataBindings.Add("Text", bindingSource, "TransferLimit");
      shortCampsInput.DataBindings.Add("Text", bindingSource, "ShortCampsThisSeason");
      sponsorRequestsInput.DataBindings.Add("Text", bindingSource, "SponsorRequests");
      scoutSpendingInput.DataBindings.Add("Text", bindingSource, "ScoutSpending");
      ShowRequirements();
    }

    /// <summary>
    /// showingRequirements is set while the boxes are written so that Requirement_CheckedChanged
    /// ignores these programmatic changes. The finally block clears the flag even if reading the
    /// club throws. With no club, every box is unchecked and both deduction combos lose their
    /// selection.
    /// </summary>
    private void ShowRequirements()
    {
      showingRequirements = true;
      try
      {
        foreach (var input in requirementInputs)
          input.Value.Checked = this.club != null && this.club.HasRequirement(input.Key);
        licenceRefusedInput.Checked = this.club != null && this.club.LicenceRefused;
        // The deduction value is used directly as the item index, so the combo items must be
        // ordered so that index equals deduction. A null club gives -1, which means no selection.
        pointDeductionInput.SelectedIndex = this.club?.PointDeduction ?? -1;
        nextPointDeductionInput.SelectedIndex = this.club?.NextSeasonPointDeduction ?? -1;
        // lockInputs pairs each checkbox with a getter that reads its state from the club.
        foreach (var input in lockInputs)
          input.Key.Checked = this.club != null && input.Value(this.club);
      }
      finally { showingRequirements = false; }
      // This runs after the flag is cleared and depends on the checkbox states set just above.
      UpdateRequirementLimits();
    }

    /// <summary>
    /// The sender's Tag must hold a ClubEnums.Requirement. After SetRequirement, everything is
    /// re-read from the club, so the boxes show what the club actually stores and the limit inputs
    /// are re-enabled to match.
    /// </summary>
    private void Requirement_CheckedChanged(object sender, System.EventArgs e)
    {
      if (showingRequirements || showingBlock || this.club == null) return;
      var input = (CheckBox)sender;
      this.club.SetRequirement((ClubEnums.Requirement)input.Tag, input.Checked);
      ShowRequirements();
    }

    /// <summary>
    /// Each limit box is editable only while its matching requirement box is checked.
    /// </summary>
    private void UpdateRequirementLimits()
    {
      spectatorLimitInput.Enabled = requirementInputs[ClubEnums.Requirement.SpectatorLimit].Checked;
      debtLimitInput.Enabled = requirementInputs[ClubEnums.Requirement.DebtLimit].Checked;
      transferSurplusInput.Enabled = requirementInputs[ClubEnums.Requirement.TransferSurplus].Checked;
      transferLimitInput.Enabled = requirementInputs[ClubEnums.Requirement.TransferLimit].Checked;
      salaryLimitInput.Enabled = requirementInputs[ClubEnums.Requirement.SalaryLimit].Checked;
    }

    /// <summary>
    /// Places the caption at x=7 and a drop-down-only combo at x=110 on the same row y. The caption
    /// is returned so the caller can show or hide it together with the input.
    /// </summary>
    private static ComboBox AddAppointmentChoice(Control box, string label, int y, out Label caption)
    {
      caption = AddLabel(box, label, 7, y);
      var input = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(110, y), Size = new System.Drawing.Size(180, 21) };
      box.Controls.Add(input);
      return input;
    }

    /// <summary>
    /// The camp inputs and test-match inputs share rows 72 and 98 and overlap.
    /// ShowNewAppointmentKind keeps at most one of the two groups visible.
    /// </summary>
    private void BuildAppointmentTab()
    {
      this.appointmentTab = new TabPage
      {
        Text = "Terminplaner",
        UseVisualStyleBackColor = true,
        AutoScroll = true,
        Padding = new Padding(3),
      };

      appointmentList = new ListView
      {
        Location = new System.Drawing.Point(6, 6), Size = new System.Drawing.Size(574, 150),
        View = System.Windows.Forms.View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false,
      };
      appointmentList.Columns.Add("Datum", 110);
      appointmentList.Columns.Add("Plan", 110);
      appointmentList.Columns.Add("Termin", 150);
      appointmentList.Columns.Add("Details", 180);
      appointmentList.SelectedIndexChanged += (s, e) => ShowSelectedAppointment();

      appointmentBox = new GroupBox { Text = "Ausgewählter Termin", Location = new System.Drawing.Point(6, 162), Size = new System.Drawing.Size(270, 76) };
      appointmentCancelButton = new Button { Text = "Absagen", Location = new System.Drawing.Point(7, 18), Size = new System.Drawing.Size(98, 23), UseVisualStyleBackColor = true };
      appointmentMoveInput = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(7, 47), Size = new System.Drawing.Size(150, 21) };
      appointmentMoveButton = new Button { Text = "Verschieben", Location = new System.Drawing.Point(163, 46), Size = new System.Drawing.Size(98, 23), UseVisualStyleBackColor = true };
      appointmentCancelButton.Click += (s, e) => CancelAppointment();
      appointmentMoveButton.Click += (s, e) => MoveAppointment();
      appointmentBox.Controls.AddRange(new Control[] { appointmentCancelButton, appointmentMoveInput, appointmentMoveButton });

      appointmentStatus = new Label { AutoSize = false, Location = new System.Drawing.Point(9, 246), Size = new System.Drawing.Size(264, 60), Text = "" };

      newAppointmentBox = new GroupBox { Text = "Neuer Termin", Location = new System.Drawing.Point(282, 162), Size = new System.Drawing.Size(298, 182) };
      Label kindCaption, dayCaption, campKindCaption, campLocationCaption, testCountryCaption, testClubCaption, testVenueCaption;
      newKindInput = AddAppointmentChoice(newAppointmentBox, "Art", 20, out kindCaption);
      // The item order equals the AddableKinds order. ShowNewAppointmentKind and AddAppointment
      // map SelectedIndex back through AddableKinds, so the two must stay aligned.
      newKindInput.Items.AddRange(AppointmentPlan.AddableKinds.Select(k => (object)AppointmentPlan.KindOf(k).Name).ToArray());
      newDayInput = AddAppointmentChoice(newAppointmentBox, "Datum", 46, out dayCaption);
      newCampKindInput = AddAppointmentChoice(newAppointmentBox, "Lagerart", 72, out campKindCaption);
      newCampKindInput.Items.AddRange(AppointmentPlan.CampKindNames.Cast<object>().ToArray());
      newCampLocationInput = AddAppointmentChoice(newAppointmentBox, "Ort", 98, out campLocationCaption);
      // The first location name is left out. AddAppointment adds 1 to the selected index, so
      // picking the first visible item sends location 1.
      newCampLocationInput.Items.AddRange(AppointmentPlan.CampLocationNames.Skip(1).Cast<object>().ToArray());
      newOpponentCountryInput = AddAppointmentChoice(newAppointmentBox, "Land", 72, out testCountryCaption);
      newOpponentInput = AddAppointmentChoice(newAppointmentBox, "Gegner", 98, out testClubCaption);
      this.opponentSelection = new ClubSelection(newOpponentCountryInput, newOpponentInput);
      newVenueInput = AddAppointmentChoice(newAppointmentBox, "Spielort", 124, out testVenueCaption);
      // Index 1 ("Auswärts") becomes the boolean venue flag passed to AddTestMatch.
      newVenueInput.Items.AddRange(new object[] { "Zu Hause", "Auswärts" });
      newFeeInput = AddInput(newAppointmentBox, "Antrittsprämie", 7, 110, 151, 40);
      // Takes the most recently added Label in the box as the fee caption. This must run right
      // after AddInput and before any other label is added.
      Label feeCaption = newAppointmentBox.Controls.OfType<Label>().Last();
      newFeeInput.KeyPress += NumericOnly_KeyPress;
      // AddAppointment parses this text as a byte and falls back to 0 if parsing fails.
      newFeeInput.TextChanged += ByteMax255_TextChanged;
      appointmentAddButton = new Button { Text = "Anlegen", Location = new System.Drawing.Point(192, 150), Size = new System.Drawing.Size(98, 23), UseVisualStyleBackColor = true };
      appointmentAddButton.Click += (s, e) => AddAppointment();
      newAppointmentBox.Controls.Add(appointmentAddButton);
      campInputs = new Control[] { newCampKindInput, campKindCaption, newCampLocationInput, campLocationCaption };
      testMatchInputs = new Control[] { newOpponentCountryInput, testCountryCaption, newOpponentInput, testClubCaption, newVenueInput, testVenueCaption, newFeeInput, feeCaption };
      newKindInput.SelectedIndexChanged += (s, e) => ShowNewAppointmentKind();

      appointmentTab.Controls.AddRange(new Control[] { appointmentList, appointmentBox, appointmentStatus, newAppointmentBox });
      ClubTabControl.Controls.Add(appointmentTab);
    }

    /// <summary>
    /// A plan is read only when a club is shown and the game check passes. Otherwise null is
    /// passed, which disables both appointment group boxes.
    /// </summary>
    private void ShowAppointments()
    {
      var fixedAddress = this.club != null && IsGameRunning(true) ? FixedAddresses.For(Memory) : null;
      ShowAppointments(fixedAddress == null ? null : AppointmentPlan.Read(Memory, fixedAddress, this.club.Country, this.club.Id));
    }

    /// <summary>
    /// The central refresh. showingAppointments blocks the SelectedIndexChanged handlers while the
    /// list and combos are refilled. The selection panel and the new-kind panel are then updated
    /// once, explicitly.
    /// </summary>
    private void ShowAppointments(AppointmentPlan plan)
    {
      this.appointmentPlan = plan;
      this.appointmentCalendar = plan != null ? GameCalendar.Read(Memory) : null;
      this.appointments = plan?.Appointments() ?? new List<AppointmentPlan.Appointment>();
      appointmentBox.Enabled = newAppointmentBox.Enabled = plan != null;
      appointmentStatus.Text = "";
      this.showingAppointments = true;
      try
      {
        appointmentList.Items.Clear();
        if (plan == null)
        {
          // The return leaves after the finally block, so ShowSelectedAppointment and
          // ShowNewAppointmentKind are not called when there is no plan.
          appointmentStatus.Text = "Kein Verein mit menschlichem Manager";
          newDayInput.DataSource = null;
          appointmentMoveInput.DataSource = null;
          return;
        }

        var fixedAddress = FixedAddresses.For(Memory);
        var clubOnly = ClubSquads.Clubs(Memory, fixedAddress);
        // Only the distinct nonzero player ids are looked up. GroupBy with First tolerates
        // repeated member ids, where a plain ToDictionary would throw.
        var playerNames = NationalSquads.Members(Memory, fixedAddress, this.appointments.Select(a => a.PlayerId).Where(id => id != 0).Distinct())
          .GroupBy(m => m.Id).ToDictionary(g => g.Key, g => g.First().Name);
        foreach (var appointment in this.appointments)
        {
          // A 3-day appointment shows its day text followed by " (3 Tage)". Single-day entries get
          // no suffix.
          var item = new ListViewItem(DayText(appointment.Day) + (appointment.Length > 1 ? string.Format(" ({0} Tage)", appointment.Length) : ""));
          item.SubItems.Add(appointment.InTrainerPlan && appointment.InManagerPlan ? "Trainer, Manager" : appointment.InTrainerPlan ? "Trainer" : "Manager");
          // Code 21 with the national-team club id is shown as "Länderspiel" instead of the kind
          // name.
          item.SubItems.Add(appointment.Kind.Code == 21 && appointment.Club != null && appointment.Club.Value.Value == Settings.NationalTeamClubId ? "Länderspiel" : appointment.Kind.Name);
          item.SubItems.Add(AppointmentDetails(appointment, clubOnly, playerNames));
          item.Tag = appointment;
          appointmentList.Items.Add(item);
        }

        // The opponent chosen before the refresh is found again by country and id. If it is gone,
        // the first club alphabetically in the plan's own country is used, then the first club
        // overall. The plan's own club is always excluded.
        var selectedOpponent = newOpponentInput.SelectedItem as ClubSquads.Entry;
        opponentSelection.Clubs = clubOnly.Where(c => !c.Is(plan.Country, plan.ClubId)).ToList();
        opponentSelection.Show((selectedOpponent == null ? null : opponentSelection.Find(selectedOpponent.Country, selectedOpponent.Id)) ?? opponentSelection.Clubs.Where(c => c.Country == plan.Country).OrderBy(c => c.Name).FirstOrDefault() ?? opponentSelection.Clubs.OrderBy(c => c.Name).FirstOrDefault());
        // Defaults are filled only when nothing is selected, so the user's choices survive a
        // refresh.
        if (newKindInput.SelectedIndex < 0) newKindInput.SelectedIndex = 0;
        if (newCampKindInput.SelectedIndex < 0) newCampKindInput.SelectedIndex = 0;
        if (newCampLocationInput.SelectedIndex < 0) newCampLocationInput.SelectedIndex = 0;
        if (newVenueInput.SelectedIndex < 0) newVenueInput.SelectedIndex = 0;
        if (newFeeInput.Text.Length == 0) newFeeInput.Text = "0";
      }
      finally { this.showingAppointments = false; }
      ShowSelectedAppointment();
      ShowNewAppointmentKind();
    }

    /// <summary>
    /// Turns a plan-relative day into a game day: ReferenceDay + day. The calendar date is looked
    /// up by that day's offset from Today. The ((x % 7) + 7) % 7 form keeps the weekday index in
    /// 0..6 for negatives: gameDay -1 gives 6. Without a calendar date, the text "Tag n" is used.
    /// </summary>
    private string DayText(int day)
    {
      var gameDay = this.appointmentPlan.ReferenceDay + day;
      var date = this.appointmentCalendar?.Date(gameDay - this.appointmentPlan.Today);
      return WeekDayNames[(gameDay % 7 + 7) % 7] + " " + (date != null ? date.Value.ToString("dd.MM.") : string.Format("Tag {0}", gameDay));
    }

    /// <summary>
    /// For camps, out-of-range kind or location indexes fall back to "Art n" or "Ort n". For codes
    /// 20 and 21, no club gives "Gegner offen", the national-team id gives the country, and
    /// otherwise TrainerEntry[8] == 1 selects "bei " over "gegen ". All other codes show the player
    /// name, or "Spieler n" if the name is unknown, or nothing for id 0. Codes 11 and 12 also
    /// append the club in parentheses.
    /// </summary>
    internal static string AppointmentDetails(AppointmentPlan.Appointment appointment,
      List<ClubSquads.Entry> clubs, Dictionary<ushort, string> players)
    {
      // Falls back to the country description plus the numeric id when the club is not in the
      // list.
      string ClubName(KeyValuePair<PlayerEnums.Country, ushort> club) =>
        clubs.FirstOrDefault(i => i.Is(club.Key, club.Value))?.Name ?? string.Format("{0} {1}", PlayerEnums.GetDescription(club.Key), club.Value);

      switch (appointment.Kind.Code)
      {
        case 3:
          int campKind = appointment.CampKind, campLocation = appointment.CampLocation;
          return (campKind >= 0 && campKind < AppointmentPlan.CampKindNames.Length ? AppointmentPlan.CampKindNames[campKind] : string.Format("Art {0}", campKind))
            + ", " + (campLocation >= 0 && campLocation < AppointmentPlan.CampLocationNames.Length ? AppointmentPlan.CampLocationNames[campLocation] : string.Format("Ort {0}", campLocation));
        case 20:
        case 21:
          var club = appointment.Club;
          if (club == null) return "Gegner offen";
          if (club.Value.Value == Settings.NationalTeamClubId) return PlayerEnums.GetDescription(club.Value.Key);
          return (appointment.TrainerEntry[8] == 1 ? "bei " : "gegen ") + ClubName(club.Value);
      }

      var name = appointment.PlayerId != 0 ? players.TryGetValue(appointment.PlayerId, out var found) ? found : string.Format("Spieler {0}", appointment.PlayerId) : "";
      if (appointment.Kind.Code == 11 || appointment.Kind.Code == 12)
      {
        var club = appointment.Club;
        if (club != null) name += " (" + ClubName(club.Value) + ")";
      }
      return name;
    }

    /// <summary>
    /// Null unless exactly one item is selected and its Tag is an appointment.
    /// </summary>
    private AppointmentPlan.Appointment SelectedAppointment =>
      this.appointmentList.SelectedItems.Count != 1 ? null : this.appointmentList.SelectedItems[0].Tag as AppointmentPlan.Appointment;

    /// <summary>
    /// Cancel is enabled by CanCancel. Move targets are offered only when CanMove allows it, and
    /// they come from FreeDays.
    /// </summary>
    private void ShowSelectedAppointment()
    {
      if (this.showingAppointments) return;
      var appointment = SelectedAppointment;
      var cancellable = appointment != null && this.appointmentPlan != null && this.appointmentPlan.CanCancel(appointment);
      var days = appointment != null && this.appointmentPlan != null && this.appointmentPlan.CanMove(appointment) ? FreeDays(appointment.Kind, appointment) : new List<DayChoice>();
      appointmentCancelButton.Enabled = cancellable;
      appointmentMoveInput.DataSource = days.Count > 0 ? days : null;
      appointmentMoveInput.Enabled = appointmentMoveButton.Enabled = days.Count > 0;
    }

    /// <summary>
    /// Scans days 0 to Days-1. The appointment being moved is passed to Fits so it doesn't block
    /// itself, and its current day is left out so moving to the same day is never offered.
    /// </summary>
    private List<DayChoice> FreeDays(AppointmentPlan.Kind kind, AppointmentPlan.Appointment except = null) =>
      Enumerable.Range(0, AppointmentPlan.Days).Where(d => (except == null || d != except.Day) && this.appointmentPlan.Fits(kind, d, except))
        .Select(d => new DayChoice { Day = d, Text = DayText(d) }).ToList();

    /// <summary>
    /// Codes 3 and 20 show the camp or test-match inputs. Other kinds show no extra inputs. If no
    /// day fits the chosen kind, the Add button is disabled.
    /// </summary>
    private void ShowNewAppointmentKind()
    {
      if (this.showingAppointments || this.appointmentPlan == null || newKindInput.SelectedIndex < 0) return;
      var code = AppointmentPlan.AddableKinds[newKindInput.SelectedIndex];
      foreach (var control in campInputs.Concat(testMatchInputs)) control.Visible = false;
      var arranged = code == 3 ? campInputs
        : code == 20 ? testMatchInputs : new Control[0];
      foreach (var control in arranged) control.Visible = true;
      var days = FreeDays(AppointmentPlan.KindOf(code));
      newDayInput.DataSource = days.Count > 0 ? days : null;
      appointmentAddButton.Enabled = days.Count > 0;
    }

    /// <summary>
    /// The message is built from the appointment captured before the reload replaces the list
    /// items.
    /// </summary>
    private void CancelAppointment()
    {
      var appointment = SelectedAppointment;
      if (appointment == null || this.appointmentPlan == null) return;
      var done = this.appointmentPlan.Cancel(appointment);
      ShowAppointmentResult(done ? appointment.Kind.Name + " am " + DayText(appointment.Day) + " abgesagt." : "Konnte nicht abgesagt werden, Details in der Logdatei.");
    }

    private void MoveAppointment()
    {
      var appointment = SelectedAppointment;
      // Returns silently if no target day is chosen.
      if (appointment == null || this.appointmentPlan == null || !(appointmentMoveInput.SelectedItem is DayChoice day)) return;
      var done = this.appointmentPlan.Move(appointment, day.Day);
      ShowAppointmentResult(done ? appointment.Kind.Name + " auf " + day.Text + " verschoben." : "Konnte nicht verschoben werden, Details in der Logdatei.");
    }

    /// <summary>
    /// Dispatches on the kind code. For camps, location +1 matches the Skip(1) used when filling
    /// the list. A test match fails without calling AddTestMatch when no opponent is selected, and
    /// an unparsable fee becomes 0.
    /// </summary>
    private void AddAppointment()
    {
      if (this.appointmentPlan == null || newKindInput.SelectedIndex < 0 || !(newDayInput.SelectedItem is DayChoice day)) return;
      var code = AppointmentPlan.AddableKinds[newKindInput.SelectedIndex];
      bool added;
      if (code == 3)
        added = this.appointmentPlan.AddCamp(day.Day, newCampKindInput.SelectedIndex, newCampLocationInput.SelectedIndex + 1);
      else if (code == 20)
        added = newOpponentInput.SelectedItem is ClubSquads.Entry opponent
          && this.appointmentPlan.AddTestMatch(day.Day, opponent.Country, opponent.Id, newVenueInput.SelectedIndex == 1, byte.TryParse(newFeeInput.Text, out var fee) ? fee : (byte)0);
      else
        added = this.appointmentPlan.AddSimple(code, day.Day);
      ShowAppointmentResult(added ? AppointmentPlan.KindOf(code).Name + " am " + day.Text + " angelegt." : "Konnte nicht angelegt werden, Details in der Logdatei.");
    }

    /// <summary>
    /// ShowAppointments clears the status text, so the message is set only after the reload,
    /// keeping it visible.
    /// </summary>
    private void ShowAppointmentResult(string message)
    {
      ShowAppointments(this.appointmentPlan.Reload());
      appointmentStatus.Text = message;
    }

    /// <summary>
    /// Works like AddAppointmentChoice, but fills the items and discards the caption.
    /// </summary>
    private static ComboBox AddLiveChoice(Control box, string label, int y, string[] names)
    {
      AddLabel(box, label, 7, y);
      var input = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(110, y), Size = new System.Drawing.Size(150, 21) };
      input.Items.AddRange(names.Cast<object>().ToArray());
      box.Controls.Add(input);
      return input;
    }

    /// <summary>
    /// Records the control the user changed, but ignores changes made during live or block
    /// refreshes.
    /// </summary>
    private void LiveInput_Changed(object sender, System.EventArgs e)
    {
      if (!this.showingLive && !this.showingBlock) this.liveChanged.Add((Control)sender);
    }

    /// <summary>
    /// Collects every bench slot's id, using 0 for empty or non-ushort values. It then refills the
    /// other slots and passes the sender as keep so the combo being used isn't rebuilt.
    /// </summary>
    private void LiveBench_Changed(object sender, System.EventArgs e)
    {
      if (this.showingLive || this.showingBlock) return;
      LiveInput_Changed(sender, e);
      FillBenchPlaces(this.liveBenchInputs.Select(c => c.SelectedValue is ushort id ? id : (ushort)0).ToArray(), (ComboBox)sender);
    }

    /// <summary>
    /// The previous showingLive value is restored rather than cleared, so a call made inside an
    /// outer refresh leaves that refresh's flag intact. bench needs at least BenchSize entries.
    /// </summary>
    private void FillBenchPlaces(ushort[] bench, ComboBox keep = null)
    {
      var previous = this.showingLive;
      this.showingLive = true;
      try
      {
        for (int i = 0; i < LiveMatch.BenchSize; i++)
        {
          if (this.liveBenchInputs[i] == keep) continue;
          // Ids chosen in other slots are excluded from this slot. For a bench of {5, 0, 9}, slot
          // 0 hides 9, and slot 1 hides 5 and 9.
          var taken = new HashSet<ushort>(bench.Where((id, slot) => slot != i && id != 0));
          // The dash entry with id 0 always comes first, so a slot can be emptied. Members with id
          // 0 are never filtered out.
          var choices = new List<NationalSquads.Member> { new NationalSquads.Member { Id = 0, Name = "–" } };
          choices.AddRange(this.liveBenchMembers.Where(m => m.Id == 0 || !taken.Contains(m.Id)));
          this.liveBenchInputs[i].DisplayMember = "Text";
          this.liveBenchInputs[i].DataSource = choices;
          this.liveBenchInputs[i].ValueMember = "Id";
          // This restores the slot's own pick after the DataSource change resets the selection.
          this.liveBenchInputs[i].SelectedValue = bench[i];
        }
      }
      finally
      {
        this.showingLive = previous;
      }
    }
  }
}
