/*
 * Edits the stadium, the neighbour clubs, the map position and the board's trust for the loaded
 * club. Block edits, neighbours and map coordinates go straight into the club object, while trust
 * is written into game memory. ShowBlock and ShowEditorSettings fill the controls while
 * showingBlock is set, and each change handler in this part returns early while it is set, so
 * filling never writes back. Block_Changed updates the club and then calls ShowCapacity to
 * recompute the legend and capacity. ShowBoard keeps the manager's CoachController in
 * boardCoachController, and SaveBoardTrust does nothing without it.
 */
namespace ObmeLia.View
{
    using ObmeLia.Model;
    using ObmeLia.Controller;
    using PlayerEnums = ObmeLia.Model.PlayerEnums;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// The Stadion tab (plan, block editor, legend) and the editor settings of the Verein and
    /// Karte tabs: choice lists, map, neighbours, manager and board trust.
    /// </summary>
    public partial class ClubView
    {
        /// <summary>
        /// Events call handlers in the order they were added, so the range limiter runs before
        /// Block_Changed on each text change. Weeks get the byte limiter and places get the 16-bit
        /// one, matching the byte and short parses in Block_Changed.
        /// </summary>
        private void InitStadium()
        {
            // Picking another block on the plan refills the four inputs for that block.
            StadiumPlanView.BlockSelected += (s, e) => ShowBlock();
            foreach (TextBox input in new[] { BlockStandingsInput, BlockSeatsInput, BlockWeeksInput })
            {
                input.KeyPress += NumericOnly_KeyPress;
                input.TextChanged += input == BlockWeeksInput ? (EventHandler)ByteMax255_TextChanged : Int16Range_TextChanged;
                input.TextChanged += Block_Changed;
            }
            BlockRoofInput.CheckedChanged += Block_Changed;
        }

        private void ShowStadium()
        {
            StadiumPlanView.Club = club;
            ShowBlock();
        }

        private void ShowBlock()
        {
            int block = StadiumPlanView.SelectedBlock;
            // The selected block indexes BlockLetters, and the box block also gets the "(Logen)"
            // suffix.
            BlockBox.Text = "Block " + Club.BlockLetters[block] + (block == Club.BoxBlock ? " (Logen)" : "");
            // The flag stops the TextChanged and CheckedChanged events raised below from writing
            // the shown values back into the club.
            showingBlock = true;
            try
            {
                // With no club, the null-conditional chain gives null, so each box shows empty
                // text.
                BlockStandingsInput.Text = club?.GetStandings(block).ToString() ?? "";
                BlockSeatsInput.Text = club?.GetSeats(block).ToString() ?? "";
                BlockWeeksInput.Text = club?.GetWeeks(block).ToString() ?? "";
                BlockRoofInput.Checked = club != null && club.HasRoof(block);
            }
            finally { showingBlock = false; }
            // The legend is recomputed for the newly shown club once the guard is off.
            ShowCapacity();
        }

        private void Block_Changed(object sender, EventArgs e)
        {
            if (showingBlock || club == null) return;
            int block = StadiumPlanView.SelectedBlock;
            short places;
            byte weeks;
            // Each sender writes only its own field. Text that does not parse, such as an emptied
            // box, leaves the club value as it was.
            if (sender == BlockStandingsInput && short.TryParse(BlockStandingsInput.Text, out places)) club.SetStandings(block, places);
            if (sender == BlockSeatsInput && short.TryParse(BlockSeatsInput.Text, out places)) club.SetSeats(block, places);
            if (sender == BlockWeeksInput && byte.TryParse(BlockWeeksInput.Text, out weeks)) club.SetWeeks(block, weeks);
            if (sender == BlockRoofInput) club.SetRoof(block, BlockRoofInput.Checked);
            ShowCapacity();
        }

        /// <summary>
        /// The legend sums the places of the finished blocks by kind; the box block counts as boxes
        /// whatever its places are. The capacity counts every finished block, as the game does.
        /// </summary>
        private void ShowCapacity()
        {
            int standingOpen = 0, standingRoofed = 0, seatsOpen = 0, seatsRoofed = 0, boxes = 0;
            // Because the loop condition checks club, a missing club leaves every sum at 0 and the
            // capacity shows "-".
            for (int block = 0; club != null && block < Club.BlockCount; block++)
            {
                // For example, a block with 2 weeks of building left adds nothing to any sum.
                if (club.GetWeeks(block) > 0) continue;
                // The box block puts both its standing places and its seats into boxes. It never
                // reaches the roof split.
                if (block == Club.BoxBlock) { boxes += club.GetStandings(block) + club.GetSeats(block); continue; }
                if (club.HasRoof(block)) { standingRoofed += club.GetStandings(block); seatsRoofed += club.GetSeats(block); }
                else { standingOpen += club.GetStandings(block); seatsOpen += club.GetSeats(block); }
            }
            LegendStandingOpenValue.Text = standingOpen.ToString("N0");
            LegendStandingRoofedValue.Text = standingRoofed.ToString("N0");
            LegendSeatsOpenValue.Text = seatsOpen.ToString("N0");
            LegendSeatsRoofedValue.Text = seatsRoofed.ToString("N0");
            LegendBoxesValue.Text = boxes.ToString("N0");
            // The capacity is written into the club before it is shown, so the club holds the
            // value the label displays.
            if (club != null) club.Capacity = club.OpenCapacity();
            CapacityValue.Text = club != null ? club.Capacity.ToString("N0") : "-";
            // The plan is redrawn so it shows the block values just edited.
            StadiumPlanView.Invalidate();
        }

        /// <summary>
        /// The enum choices get their items before InitClubTabControl binds SelectedValue; the
        /// neighbour choices and the map edit the club directly.
        /// </summary>
        private void InitEditorSettings()
        {
            EnumChoice(ArticleInput, typeof(ClubEnums.Article));
            EnumChoice(PrepositionInput, typeof(ClubEnums.Preposition));
            EnumChoice(FanTurnoutInput, typeof(ClubEnums.FanTurnout));
            EnumChoice(FanTypeInput, typeof(ClubEnums.FanType));
            EnumChoice(BoardInput, typeof(ClubEnums.Board));
            EnumChoice(AssociationInput, typeof(ClubEnums.AssociationImage));
            EnumChoice(PublicImageInput, typeof(ClubEnums.PublicImage));
            // The if covers only the assignment, so the map redraws on every selection change,
            // filling included. A value is stored only when SelectedValue is a byte.
            ArchRivalInput.SelectedIndexChanged += (s, e) => { if (!showingBlock && club != null && ArchRivalInput.SelectedValue is byte id) club.ArchRivalId = id; ClubMapView.Invalidate(); };
            FanFriendshipInput.SelectedIndexChanged += (s, e) => { if (!showingBlock && club != null && FanFriendshipInput.SelectedValue is byte id) club.FanFriendshipId = id; ClubMapView.Invalidate(); };
            foreach (TextBox input in new[] { MapXInput, MapYInput })
            {
                input.KeyPress += NumericOnly_KeyPress;
                input.TextChanged += Int16Range_TextChanged;
                input.TextChanged += Map_Changed;
            }
            // The picked point is written into the two text boxes, so it reaches the club through
            // Map_Changed with the same limiter and parsing as typed input.
            ClubMapView.PositionPicked += (s, e) =>
            {
                if (club == null) return;
                MapXInput.Text = e.X.ToString();
                MapYInput.Text = e.Y.ToString();
            };
        }

        private static void EnumChoice(ComboBox input, Type type)
        {
            // Each item pairs the enum value with its description. With ValueMember set to Value,
            // SelectedValue returns the Enum itself, which the later binding relies on.
            input.DataSource = Enum.GetValues(type).Cast<Enum>().Select(v => new { Value = v, Text = ClubEnums.GetDescription(v) }).ToList();
            input.DisplayMember = "Text";
            input.ValueMember = "Value";
        }

        private void Map_Changed(object sender, EventArgs e)
        {
            short value;
            // Text that is not a short, such as an empty box, writes nothing.
            if (showingBlock || club == null || !short.TryParse(((TextBox)sender).Text, out value)) return;
            // Any sender other than MapXInput is treated as the Y box.
            if (sender == MapXInput) club.MapX = value; else club.MapY = value;
            ClubMapView.Invalidate();
        }

        private void ShowEditorSettings()
        {
            JerseyEditor.Club = club;
            // Without a club or a running game there are no addresses, and the country list stays
            // empty.
            FixedAddresses fixedAddresses = club != null && IsGameRunning(true) ? FixedAddresses.For(Memory) : null;
            List<ClubRecords.Entry> countryClubs = fixedAddresses == null ? new List<ClubRecords.Entry>()
                : ClubRecords.CountryClubs(Memory, fixedAddresses, club.Country);
            // With an empty list the lambda never runs, so club.Id is not read when club is null.
            List<ClubRecords.Entry> neighbours = countryClubs.Where(c => c.Id != club.Id).ToList();
            showingBlock = true;
            try
            {
                foreach (ComboBox input in new[] { ArchRivalInput, FanFriendshipInput })
                {
                    input.DisplayMember = "Text";
                    // "keiner" with Club.NoClub comes first, then the other clubs of the same
                    // country. The list is rebuilt on every show, so it follows the club's
                    // country.
                    input.DataSource = new[] { new { Value = Club.NoClub, Text = "keiner" } }.Concat(neighbours.Select(c => new { Value = c.Id, Text = c.Name })).ToList();
                    input.ValueMember = "Value";
                }
                // A club without a rival or friendship selects the "keiner" entry through NoClub.
                ArchRivalInput.SelectedValue = club?.ArchRivalId ?? Club.NoClub;
                FanFriendshipInput.SelectedValue = club?.FanFriendshipId ?? Club.NoClub;
                MapXInput.Text = club?.MapX.ToString() ?? "";
                MapYInput.Text = club?.MapY.ToString() ?? "";
                ClubMapView.Clubs = countryClubs;
                ClubMapView.Club = club;
                // ShowBoard runs inside the guarded block together with the rest of the filling.
                ShowBoard(fixedAddresses);
            }
            finally { showingBlock = false; }
        }

        /// <summary>
        /// The manager is the Mitspieler whose number the working copy keeps (0 or none: the
        /// computer); the board's trust in him is edited through his CoachController.
        /// </summary>
        private void ShowBoard(FixedAddresses fixedAddresses)
        {
            // One byte from the first working copy holds the manager's number. It is null when
            // there are no addresses or no shown copies.
            byte[] manager = fixedAddresses != null && shownCopies.Count > 0 ? Memory.ReadBytesAtAddress(shownCopies[0] + Settings.ClubManagerOffset, 1) : null;
            boardCoachController = null;
            if (manager != null && manager[0] != 0)
            {
                bool isGog = !Memory.Layout.HasOriginalBuildAnchors;
                // The first active trainer whose Mitspieler id equals that byte is taken.
                // DefaultIfEmpty gives -1 when none matches, which leaves the controller null.
                int trainer = CoachController.GetActiveTrainers(Memory, isGog, PlayerEnums.AddressType.OWN)
                    .Select(t => t.Key).Where(index => CoachController.MitspielerIdOf(Memory, index) == manager[0]).DefaultIfEmpty(-1).First();
                if (trainer >= 0)
                    boardCoachController = new CoachController(Memory, isGog, PlayerEnums.AddressType.OWN, trainer);
            }
            Coach coach = boardCoachController?.Coach;
            // A found coach shows his name. A club without a matching coach shows "Computer", and
            // no club shows "-".
            ManagerValue.Text = coach != null ? Trainer.TrainerName(new KeyValuePair<int, Coach>(0, coach)) : club != null ? "Computer" : "-";
            BoardTrustInput.Text = coach != null ? coach.BoardTrust.ToString() : "";
            // Without a coach the trust box is empty and disabled, so SaveBoardTrust has nothing
            // to write.
            BoardTrustInput.Enabled = coach != null;
        }

        /// <summary>Writes the trust base that gives the entered trust with the manager's bonus.</summary>
        private void SaveBoardTrust()
        {
            byte trust;
            Coach coach = boardCoachController?.Coach;
            // Text that is not a byte, such as "300" or empty, returns before the model changes.
            if (coach == null || !byte.TryParse(BoardTrustInput.Text, out trust)) return;
            // BoardTrust is set first so that BoardTrustBase, which is written below, is derived
            // from the entered trust.
            coach.BoardTrust = trust;
            // The four bytes at this module offset point to the club working copy. Index 0 is used
            // when the original build anchors are present, otherwise index 1, the same split
            // ShowBoard uses for its isGog flag.
            byte[] pointer = Memory.ReadBytesAtAddress(Memory.ModuleBase + Convert.ToUInt32(Settings.ClubAddress[Memory.Layout.HasOriginalBuildAnchors ? 0 : 1], 16), 4);
            if (pointer == null) return;
            // Tools.SumHex adds the hex strings of the pointer, the coach's offset and the trust
            // field's address, so the result is the trust field inside the working copy.
            string address = Tools.SumHex(BitConverter.ToUInt32(pointer, 0).ToString("X"), coach.Offset, coach.Addresses[CoachEnums.AddressKey.TRUST]);
            Memory.WriteBytesAtAddress(Convert.ToUInt32(address, 16), BitConverter.GetBytes(coach.BoardTrustBase));
        }
    }
}
