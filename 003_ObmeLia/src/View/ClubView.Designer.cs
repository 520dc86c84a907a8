namespace ObmeLia.View
{
    using System.Drawing;
    using System.Windows.Forms;

    public partial class ClubView
    {
        /// <summary>
        /// Creates the controls the fields of ClubView.cs name: the tabs Allgemein, Stadion,
        /// Verein, Karte, Trikots and Taktik, the club selection and the Speichern and Neu laden
        /// buttons. The tabs after Taktik are built in code (Build…Tab).
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();
            Name = "ClubView";
            Size = new Size(630, 423);
            Font = new Font("Microsoft Sans Serif", 8.25f);
            BackgroundImage = Properties.Resources.TabControl;

            ClubTabControl = new TabControl { Name = "ClubTabControl", Location = new Point(20, 13), Size = new Size(594, 372) };
            GeneralTab = Page("GeneralTab", "Allgemein");
            StadiumTab = Page("StadiumTab", "Stadion");
            IdentityTab = Page("IdentityTab", "Verein");
            MapTab = Page("MapTab", "Karte");
            JerseyTab = Page("JerseyTab", "Trikots");
            TacticsTab = Page("TacticsTab", "Taktik/Personal");
            ClubTabControl.Controls.AddRange(new Control[] { GeneralTab, StadiumTab, IdentityTab, MapTab, JerseyTab, TacticsTab });

            // Allgemein
            ClubGeneralBox = Box(GeneralTab, "Verein und Stadion", 6, 6, 288, 178);
            ClubNameLabel = Caption(ClubGeneralBox, "Vereinsname", 20);
            ClubNameInput = TextInput(ClubGeneralBox, 110, 20, 170);
            ClubNameInput.MaxLength = 19;
            StadiumNameLabel = Caption(ClubGeneralBox, "Stadion", 46);
            StadiumNameInput = TextInput(ClubGeneralBox, 110, 46, 170);
            StadiumNameInput.MaxLength = 28;
            GardeningLabel = Caption(ClubGeneralBox, "Rasen", 72);
            FieldCondition = ChoiceInput(ClubGeneralBox, 110, 72, 170);
            DisplayUnitLabel = Caption(ClubGeneralBox, "Anzeige", 98);
            DisplayUnit = ChoiceInput(ClubGeneralBox, 110, 98, 170);
            HeatingCheckBox = CheckInput(ClubGeneralBox, "Rasenheizung", 10, 126);
            FloodlightCheckbox = CheckInput(ClubGeneralBox, "Flutlicht", 150, 126);
            RunningTrackCheckBox = CheckInput(ClubGeneralBox, "Laufbahn", 10, 150);
            UpperSeatsCheckBox = CheckInput(ClubGeneralBox, "Oberrang", 150, 150);

            FinanceBox = Box(GeneralTab, "Finanzen (DM)", 300, 6, 280, 178);
            WealthLabel = Caption(FinanceBox, "Vermögen", 20);
            WealthInput = NumberInput(FinanceBox, 160, 20, 110);
            LeagueLabel = Caption(FinanceBox, "Einnahmen Ligaspiele", 46);
            LeagueInput = NumberInput(FinanceBox, 160, 46, 110);
            FriendlyLabel = Caption(FinanceBox, "Einnahmen Freundschaftsspiele", 72);
            FriendlyInput = NumberInput(FinanceBox, 160, 72, 110);
            AdsLabel = Caption(FinanceBox, "Einnahmen Werbung", 98);
            AdsInput = NumberInput(FinanceBox, 160, 98, 110);
            SponsorLabel = Caption(FinanceBox, "Sponsorgeld", 124);
            SponsorInput = NumberInput(FinanceBox, 160, 124, 110);
            SponsorPeriodLabel = Caption(FinanceBox, "Sponsorlaufzeit", 150);
            SponsorPeriod = NumberInput(FinanceBox, 230, 150, 40);

            TeamValuesBox = Box(GeneralTab, "Mannschaft", 6, 190, 288, 124);
            RespectLabel = Caption(TeamValuesBox, "Respekt", 20);
            RespectInput = NumberInput(TeamValuesBox, 230, 20, 50);
            SpiritLabel = Caption(TeamValuesBox, "Moral", 44);
            SpiritInput = NumberInput(TeamValuesBox, 230, 44, 50);
            Will2WinLabel = Caption(TeamValuesBox, "Siegeswille", 68);
            Will2WinInput = NumberInput(TeamValuesBox, 230, 68, 50);
            TeamCohesionLabel = Caption(TeamValuesBox, "Mannschaftsgefüge", 92);
            TeamCohesionInput = NumberInput(TeamValuesBox, 230, 92, 50);

            GrantBox = Box(GeneralTab, "Zuschüsse und Fans", 300, 190, 280, 124);
            GrantPotLabel = Caption(GrantBox, "Zuschusstopf (DM)", 20);
            GrantPotInput = NumberInput(GrantBox, 160, 20, 110);
            GrantRateLabel = Caption(GrantBox, "Zuschussrate", 44);
            GrantRateInput = NumberInput(GrantBox, 200, 44, 70);
            FreeTicketsLabel = Caption(GrantBox, "Freikarten", 68);
            FreeTicketsInput = NumberInput(GrantBox, 200, 68, 70);
            RoadGameSupportLabel = Caption(GrantBox, "Auswärtsfahrten", 92);
            RoadGameSupportInput = NumberInput(GrantBox, 200, 92, 70);

            // Stadion
            StadiumPlanView = new StadiumPlan { Name = "StadiumPlanView", Location = new Point(6, 6), Size = new Size(300, 240), ForeColor = Color.Black };
            StadiumTab.Controls.Add(StadiumPlanView);
            CapacityLabel = new Label { AutoSize = true, Location = new Point(9, 256), Text = "Kapazität (ohne Baustellen)" };
            CapacityValue = new Label { AutoSize = false, Location = new Point(200, 256), Size = new Size(100, 13), TextAlign = ContentAlignment.MiddleRight, Text = "-" };
            StadiumTab.Controls.AddRange(new Control[] { CapacityLabel, CapacityValue });
            BlockBox = Box(StadiumTab, "Block", 312, 6, 268, 130);
            BlockStandingsLabel = Caption(BlockBox, "Stehplätze", 20);
            BlockStandingsInput = NumberInput(BlockBox, 180, 20, 78);
            BlockSeatsLabel = Caption(BlockBox, "Sitzplätze", 46);
            BlockSeatsInput = NumberInput(BlockBox, 180, 46, 78);
            BlockWeeksLabel = Caption(BlockBox, "Bauzeit (Wochen)", 72);
            BlockWeeksInput = NumberInput(BlockBox, 180, 72, 78);
            BlockRoofInput = CheckInput(BlockBox, "Überdacht", 10, 100);
            LegendBox = Box(StadiumTab, "Legende", 312, 142, 268, 172);
            LegendStandingOpenSwatch = Swatch(LegendBox, StadiumPlan.StandingOpenColor, 20);
            LegendStandingOpenLabel = Caption(LegendBox, "Stehplätze", 20, 30);
            LegendStandingOpenValue = ValueLabel(LegendBox, 20);
            LegendStandingRoofedSwatch = Swatch(LegendBox, StadiumPlan.StandingRoofedColor, 44);
            LegendStandingRoofedLabel = Caption(LegendBox, "Stehplätze überdacht", 44, 30);
            LegendStandingRoofedValue = ValueLabel(LegendBox, 44);
            LegendSeatsOpenSwatch = Swatch(LegendBox, StadiumPlan.SeatsOpenColor, 68);
            LegendSeatsOpenLabel = Caption(LegendBox, "Sitzplätze", 68, 30);
            LegendSeatsOpenValue = ValueLabel(LegendBox, 68);
            LegendSeatsRoofedSwatch = Swatch(LegendBox, StadiumPlan.SeatsRoofedColor, 92);
            LegendSeatsRoofedLabel = Caption(LegendBox, "Sitzplätze überdacht", 92, 30);
            LegendSeatsRoofedValue = ValueLabel(LegendBox, 92);
            LegendBoxesSwatch = Swatch(LegendBox, StadiumPlan.BoxesColor, 116);
            LegendBoxesLabel = Caption(LegendBox, "Logen (Block K)", 116, 30);
            LegendBoxesValue = ValueLabel(LegendBox, 116);
            LegendNegativeSwatch = Swatch(LegendBox, StadiumPlan.NegativeColor, 140);
            LegendNegativeLabel = Caption(LegendBox, "im Bau oder negativ", 140, 30);

            // Verein
            ClubIdentityBox = Box(IdentityTab, "Verein und Fans", 6, 6, 288, 230);
            ShortNameLabel = Caption(ClubIdentityBox, "Kürzel", 20);
            ShortNameInput = TextInput(ClubIdentityBox, 110, 20, 50);
            ShortNameInput.MaxLength = ObmeLia.Model.Club.ShortNameLength;
            TownLabel = Caption(ClubIdentityBox, "Ort", 46);
            TownInput = TextInput(ClubIdentityBox, 110, 46, 170);
            TownInput.MaxLength = ObmeLia.Model.Club.TownLength;
            ArticleLabel = Caption(ClubIdentityBox, "Artikel", 72);
            ArticleInput = ChoiceInput(ClubIdentityBox, 110, 72, 170);
            PrepositionLabel = Caption(ClubIdentityBox, "Präposition", 98);
            PrepositionInput = ChoiceInput(ClubIdentityBox, 110, 98, 170);
            ChantLabel = Caption(ClubIdentityBox, "Anfeuerung", 124);
            ChantInput = TextInput(ClubIdentityBox, 110, 124, 170);
            ChantInput.MaxLength = ObmeLia.Model.Club.FanTextLength;
            FanNameLabel = Caption(ClubIdentityBox, "Fanbezeichnung", 150);
            FanNameInput = TextInput(ClubIdentityBox, 110, 150, 170);
            FanNameInput.MaxLength = ObmeLia.Model.Club.FanTextLength;
            FanTypeLabel = Caption(ClubIdentityBox, "Fantyp", 176);
            FanTypeInput = ChoiceInput(ClubIdentityBox, 110, 176, 170);
            FanTurnoutLabel = Caption(ClubIdentityBox, "Fanaufkommen", 202);
            FanTurnoutInput = ChoiceInput(ClubIdentityBox, 110, 202, 170);

            BoardBox = Box(IdentityTab, "Vorstand und Verband", 300, 6, 280, 152);
            BoardLabel = Caption(BoardBox, "Vorstand", 20);
            BoardInput = ChoiceInput(BoardBox, 110, 20, 160);
            AssociationLabel = Caption(BoardBox, "Ansehen Verband", 46);
            AssociationInput = ChoiceInput(BoardBox, 110, 46, 160);
            PublicImageLabel = Caption(BoardBox, "Öffentlichkeit", 72);
            PublicImageInput = ChoiceInput(BoardBox, 110, 72, 160);
            ManagerLabel = Caption(BoardBox, "Manager", 98);
            ManagerValue = new Label { AutoSize = false, Location = new Point(110, 101), Size = new Size(160, 13), Text = "-" };
            BoardBox.Controls.Add(ManagerValue);
            BoardTrustLabel = Caption(BoardBox, "Vertrauen Vorstand", 124);
            BoardTrustInput = NumberInput(BoardBox, 220, 124, 50);

            // Karte
            ClubMapView = new ClubMap { Name = "ClubMapView", Location = new Point(6, 6), Size = new Size(300, 308), BackColor = Color.FromArgb(235, 240, 225) };
            MapTab.Controls.Add(ClubMapView);
            FansBox = Box(MapTab, "Position und Nachbarn", 312, 6, 268, 130);
            MapXLabel = Caption(FansBox, "Karte X", 20);
            MapXInput = NumberInput(FansBox, 198, 20, 60);
            MapYLabel = Caption(FansBox, "Karte Y", 46);
            MapYInput = NumberInput(FansBox, 198, 46, 60);
            ArchRivalLabel = Caption(FansBox, "Erzrivale", 72);
            ArchRivalInput = ChoiceInput(FansBox, 98, 72, 160);
            FanFriendshipLabel = Caption(FansBox, "Fanfreundschaft", 98);
            FanFriendshipInput = ChoiceInput(FansBox, 98, 98, 160);
            MapLegendBox = Box(MapTab, "Legende", 312, 142, 268, 96);
            MapLegendOwnSwatch = Swatch(MapLegendBox, ClubMap.OwnColor, 20);
            MapLegendOwnLabel = Caption(MapLegendBox, "Dieser Verein", 20, 30);
            MapLegendRivalSwatch = Swatch(MapLegendBox, ClubMap.RivalColor, 44);
            MapLegendRivalLabel = Caption(MapLegendBox, "Erzrivale", 44, 30);
            MapLegendFriendSwatch = Swatch(MapLegendBox, ClubMap.FriendColor, 68);
            MapLegendFriendLabel = Caption(MapLegendBox, "Fanfreundschaft", 68, 30);

            // Trikots
            JerseyEditor = new JerseyView { Name = "JerseyEditor", Dock = DockStyle.Fill };
            JerseyTab.Controls.Add(JerseyEditor);

            // Taktik & Personal
            TacticsBox = Box(TacticsTab, "Taktik", 6, 6, 240, 204);
            OffsideTrapLabel = Caption(TacticsBox, "Abseitsfalle", 20);
            OffsideTrapInput = NumberInput(TacticsBox, 170, 20, 60);
            AntiOffsideTrapLabel = Caption(TacticsBox, "Anti-Abseitsfalle", 46);
            AntiOffsideTrapInput = ChoiceInput(TacticsBox, 170, 46, 60);
            PressingLabel = Caption(TacticsBox, "Pressing", 72);
            PressingInput = ChoiceInput(TacticsBox, 170, 72, 60);
            DirtyTricksLabel = Caption(TacticsBox, "Miese Tricks", 98);
            DirtyTricksInput = ChoiceInput(TacticsBox, 170, 98, 60);
            ThrowInsLabel = Caption(TacticsBox, "Einwürfe", 124);
            ThrowInsInput = ChoiceInput(TacticsBox, 170, 124, 60);
            FreeKicksLabel = Caption(TacticsBox, "Freistöße", 150);
            FreeKicksInput = ChoiceInput(TacticsBox, 170, 150, 60);
            CornersLabel = Caption(TacticsBox, "Ecken", 176);
            CornersInput = ChoiceInput(TacticsBox, 170, 176, 60);

            StaffBox = Box(TacticsTab, "Personal", 252, 6, 328, 180);
            CoTrainerHeader = Caption(StaffBox, "Co-Trainer", 18, 100);
            GoalkeeperCoachHeader = Caption(StaffBox, "Torwarttrainer", 18, 214);
            StaffNameLabel = Caption(StaffBox, "Vorname", 44);
            CoTrainerFirstnameInput = TextInput(StaffBox, 100, 44, 108);
            GoalkeeperCoachFirstnameInput = TextInput(StaffBox, 214, 44, 108);
            StaffLastnameLabel = Caption(StaffBox, "Nachname", 70);
            CoTrainerLastnameInput = TextInput(StaffBox, 100, 70, 108);
            GoalkeeperCoachLastnameInput = TextInput(StaffBox, 214, 70, 108);
            StaffCompetenceLabel = Caption(StaffBox, "Kompetenz", 96);
            CoTrainerCompetenceInput = ChoiceInput(StaffBox, 100, 96, 60);
            GoalkeeperCoachCompetenceInput = ChoiceInput(StaffBox, 214, 96, 60);
            StaffContractLabel = Caption(StaffBox, "Vertrag (Jahre)", 122);
            CoTrainerContractInput = NumberInput(StaffBox, 100, 122, 60);
            GoalkeeperCoachContractInput = NumberInput(StaffBox, 214, 122, 60);
            StaffSalaryLabel = Caption(StaffBox, "Gehalt (DM)", 148);
            CoTrainerSalaryInput = NumberInput(StaffBox, 100, 148, 108);
            GoalkeeperCoachSalaryInput = NumberInput(StaffBox, 214, 148, 108);
            foreach (TextBox name in new[] { CoTrainerFirstnameInput, GoalkeeperCoachFirstnameInput, CoTrainerLastnameInput, GoalkeeperCoachLastnameInput })
                name.MaxLength = ObmeLia.Model.Club.StaffNameLength;

            // Auswahl und Knöpfe
            ReloadBtn = new Button { Name = "ReloadBtn", Text = "Werte neuladen", Location = new Point(20, 391), Size = new Size(114, 23), UseVisualStyleBackColor = true };
            ReloadBtn.Click += ReloadBtn_Click;
            ClubCountryInput = new ComboBox { Name = "ClubCountryInput", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(146, 392), Size = new Size(120, 21) };
            ClubInput = new ComboBox { Name = "ClubInput", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(272, 392), Size = new Size(208, 21) };
            SaveBtn = new Button { Name = "SaveBtn", Text = "Speichern", Location = new Point(500, 391), Size = new Size(114, 23), UseVisualStyleBackColor = true };
            SaveBtn.Click += SaveBtn_Click;
            Controls.AddRange(new Control[] { ClubTabControl, ReloadBtn, ClubCountryInput, ClubInput, SaveBtn });
            ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private static TabPage Page(string name, string text)
        {
            return new TabPage { Name = name, Text = text, UseVisualStyleBackColor = true, AutoScroll = true, Padding = new Padding(3) };
        }

        private static GroupBox Box(Control page, string text, int x, int y, int width, int height)
        {
            var box = new GroupBox { Text = text, Location = new Point(x, y), Size = new Size(width, height) };
            page.Controls.Add(box);
            return box;
        }

        private static Label Caption(Control box, string text, int y, int x = 7)
        {
            return AddLabel(box, text, x, y);
        }

        private static TextBox TextInput(Control box, int x, int y, int width)
        {
            var input = new TextBox { Location = new Point(x, y), Size = new Size(width, 20) };
            box.Controls.Add(input);
            return input;
        }

        private static TextBox NumberInput(Control box, int x, int y, int width)
        {
            TextBox input = TextInput(box, x, y, width);
            input.TextAlign = HorizontalAlignment.Right;
            return input;
        }

        private static ComboBox ChoiceInput(Control box, int x, int y, int width)
        {
            var input = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(x, y), Size = new Size(width, 21) };
            box.Controls.Add(input);
            return input;
        }

        private static CheckBox CheckInput(Control box, string text, int x, int y)
        {
            var input = new CheckBox { Text = text, Location = new Point(x, y), AutoSize = true };
            box.Controls.Add(input);
            return input;
        }

        private static Panel Swatch(Control box, Color color, int y)
        {
            var swatch = new Panel { BackColor = color, Location = new Point(10, y + 2), Size = new Size(14, 14), BorderStyle = BorderStyle.FixedSingle };
            box.Controls.Add(swatch);
            return swatch;
        }

        private static Label ValueLabel(Control box, int y)
        {
            var value = new Label { AutoSize = false, Location = new Point(170, y + 3), Size = new Size(88, 13), TextAlign = ContentAlignment.MiddleRight, Text = "-" };
            box.Controls.Add(value);
            return value;
        }
    }
}
