/*
 * Lists the players of one club from the running game and edits the selected player across eleven
 * tabs, with extra tools for team fitness and transfers. A club arrives through ShowClub or the
 * picker. RefreshList then reads the game date and the players and fills the list, and selecting
 * an entry lets ShowPlayer copy that player's fields into the controls. Save clones the shown
 * player (or the healed copy), writes the control values into the clone, passes old and new to the
 * game and reloads. Many stored values are bit-packed, so each write replaces only the bits the
 * form controls and keeps the rest. A one-second timer keeps condition and freshness fixed for the
 * club on which freezing was switched on.
 */
using A3_Trainer.Controller;
using A3_Trainer.Model;
using AnstossTrainer.Shared;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace A3_Trainer.View
{
    /// <summary>
    /// Spielereditor zu Anstoss 3.
    /// </summary>
    internal sealed class PlayerView : TrainerView
    {
        /// <summary>
        /// The country and club boxes belong to the ClubPicker built in the constructor, which
        /// fills them and raises Picked.
        /// </summary>
        private readonly ComboBox countryBox = Combo();
        private readonly ComboBox clubBox = Combo();
        /// <summary>
        /// The game supplies the country names, first names, the date and the players, and takes
        /// every write, so every read here goes through it.
        /// </summary>
        private readonly A3Game game;
        private readonly ListView list = new ListView();
        private readonly TabControl tabs = new TabControl();
        private readonly TextBox lastNameValue = NameBox();
        private readonly TextBox firstNameValue = NameBox();
        private readonly TextBox artistNameValue = NameBox();
        /// <summary>
        /// The birth fields start at 0 because ShowPlayer writes 0 for a date that is not IsValid,
        /// and Save rejects a changed date that does not Exist.
        /// </summary>
        private readonly NumericUpDown birthDay = Number(0, 31);
        private readonly NumericUpDown birthMonth = Number(0, 12);
        private readonly NumericUpDown birthYear = Number(0, 3000);
        private readonly Label ageValue = new Label();
        private readonly Label teamValue = new Label();
        /// <summary>
        /// Visible only while a shown player has no working copy; it is hidden again when no player
        /// is shown.
        /// </summary>
        private readonly Label notLoaded = new Label { Text = "Spieler nicht geladen" };
        private readonly ComboBox nationality = Combo();
        private readonly ComboBox secondNationality = Combo();
        private readonly CheckBox homegrownForeigner = new CheckBox { Text = "Fußballinländer" };
        private readonly CheckBox nationalPlayer = new CheckBox { Text = "Nationalspieler" };
        private readonly CheckBox nationalTeamRetired = new CheckBox
        {
            Text = "Aus Nationalmannschaft zurückgetreten",
        };
        private readonly CheckBox captainRetired = new CheckBox { Text = "Als Kapitän zurückgetreten" };
        /// <summary>
        /// These four arrays are filled in Data2Page from the controls Options creates, in table
        /// order, so an array index equals the stored value.
        /// </summary>
        private RadioButton[] skinRadios;
        private RadioButton[] hairColorRadios;
        private RadioButton[] hairTypeRadios;
        private CheckBox[] beardChecks;
        /// <summary>
        /// One radio per editor position; its Tag holds the position code that is compared with
        /// Player.Position and written back.
        /// </summary>
        private readonly RadioButton[] positionRadios = new RadioButton[Tables.EditorPositions.Length];
        /// <summary>
        /// One entry shorter because the first editor position gets no side-position box, so side
        /// box i-1 belongs to position i.
        /// </summary>
        private readonly CheckBox[] sideChecks = new CheckBox[Tables.EditorPositions.Length - 1];
        private readonly NumericUpDown strength = Number(1, Tables.MaxStrength);
        private readonly ComboBox talent = DropDown(Tables.Talents);
        private readonly NumericUpDown condition = Number(0, 100);
        private readonly NumericUpDown freshness = Number(0, 100);
        private readonly Label morale = new Label();
        private readonly NumericUpDown formBase = Number(0, Tables.MaxFormBase);
        /// <summary>
        /// The first entry of Tables.Feet is left out, so a combo index is Foot - 1 and only stored
        /// values 1 to 3 are selectable.
        /// </summary>
        private readonly ComboBox foot = DropDown(Tables.Feet.Skip(1));
        private readonly NumericUpDown shirt = Number(0, 99);
        private RadioButton[] audienceRadios;
        private RadioButton[] healthRadios;
        private readonly Label injuryValue = new Label();
        private readonly Button heal = new Button { Text = "Heilen" };
        private GroupBox fieldGroup;
        private GroupBox keeperGroup;
        private readonly CheckBox[] fieldPlus = new CheckBox[Tables.FieldSkills.Length];
        private readonly CheckBox[] fieldMinus = new CheckBox[Tables.FieldSkills.Length];
        private readonly CheckBox[] keeperPlus = new CheckBox[Tables.GoalkeeperSkills.Length];
        private readonly CheckBox[] keeperMinus = new CheckBox[Tables.GoalkeeperSkills.Length];
        private readonly CheckedListBox traits = new CheckedListBox { CheckOnClick = true };
        private readonly CheckedListBox character = new CheckedListBox { CheckOnClick = true };
        /// <summary>
        /// These four contract values are whole numbers in the units shown by the labels in
        /// ContractPage, from 0 to 65535.
        /// </summary>
        private readonly NumericUpDown salary = Number(0, 65535);
        private readonly NumericUpDown matchBonus = Number(0, 65535);
        private readonly NumericUpDown goalBonus = Number(0, 65535);
        private readonly NumericUpDown releaseClause = Number(0, 65535);
        private readonly NumericUpDown contractEnd = Number(1990, 2100);
        private readonly ComboBox validity = DropDown(Tables.ContractValidity);
        private readonly CheckBox clubOption = new CheckBox { Text = "Option Verein auf Verlängerung" };
        private readonly CheckBox playerOption = new CheckBox { Text = "Option Spieler auf Verlängerung" };
        private readonly CheckBox regularPlace = new CheckBox { Text = "Stammplatzgarantie" };
        private readonly ComboBox relationship = DropDown(Tables.Relationships);
        private readonly ComboBox relationshipState = DropDown(Tables.RelationshipStates);
        private readonly ComboBox partner = Combo();
        private readonly NumericUpDown childCount = Number(0, 5);
        /// <summary>
        /// The five child rows are built once and never grow; childCount has the same maximum of 5.
        /// </summary>
        private readonly ComboBox[] childNames = new ComboBox[5];
        private readonly NumericUpDown[] childDays = new NumericUpDown[5];
        private readonly NumericUpDown[] childMonths = new NumericUpDown[5];
        private readonly NumericUpDown[] childYears = new NumericUpDown[5];
        /// <summary>
        /// NameCountry whose first-name list is currently loaded into the partner and child boxes;
        /// -1 forces the first load.
        /// </summary>
        private int firstNamesOf = -1;
        /// <summary>
        /// True while ShowPrivateNames sets the child count, so ShowChildRows only enables rows and
        /// does not fill defaults into the player's own rows.
        /// </summary>
        private bool showingChildren;
        private readonly ComboBox hobby = DropDown(Tables.Hobbies);
        /// <summary>
        /// One box per SeasonStat.All entry, in the same order as Player.SeasonStats.
        /// </summary>
        private readonly NumericUpDown[] seasonStats = new NumericUpDown[SeasonStat.All.Length];
        private GroupBox transferGroup;
        private readonly ComboBox transferCountry = Combo();
        private readonly ComboBox transferClub = Combo();
        private readonly NumericUpDown transferFee = Number(0, 2000000);
        private readonly CheckBox transferNow = new CheckBox
        {
            Text = "sofort (sonst zum Saisonende)",
        };
        private readonly CheckBox transferListed = new CheckBox
        {
            Text = "Auf der Transferliste (mit Speichern)",
        };
        private readonly Button transferRequest = new Button { Text = "Wechsel anfordern" };
        private readonly Label transferStatus = new Label();
        /// <summary>
        /// Text of the last transfer outcome. It is shown for every player without a pending
        /// request and is cleared by a new request.
        /// </summary>
        private string transferNote = "";
        private readonly Button save = new Button { Text = "Speichern" };
        private readonly Button reload = new Button { Text = "Neu laden" };
        private readonly Label status = new Label();
        private GroupBox teamGroup;
        private readonly NumericUpDown teamCondition = Number(0, 100);
        private readonly NumericUpDown teamFreshness = Number(0, 100);
        private readonly CheckBox freezeCondition = new CheckBox { Text = "einfrieren" };
        private readonly CheckBox freezeFreshness = new CheckBox { Text = "einfrieren" };
        private readonly Button teamApply = new Button { Text = "Für alle setzen" };
        /// <summary>
        /// Runs once per second while a freeze box is checked; each tick calls Freeze.
        /// </summary>
        private readonly System.Windows.Forms.Timer freezeTimer =
            new System.Windows.Forms.Timer { Interval = 1000 };
        /// <summary>
        /// Club shown in the list; null leaves the list empty.
        /// </summary>
        private ClubKey? club;
        /// <summary>
        /// Club the freeze timer writes to. It is fixed when freezing starts and is cleared when
        /// both boxes are unchecked.
        /// </summary>
        private ClubKey? frozenClub;
        private readonly ClubPicker picker;
        private List<Player> players = new List<Player>();
        /// <summary>
        /// Player in the form and the baseline against which Save compares; null when nothing is
        /// selected.
        /// </summary>
        private Player shown;
        /// <summary>
        /// Copy with the injury cleared by Heal. Save starts from it instead of shown, and
        /// ShowPlayer drops it when the selection changes.
        /// </summary>
        private Player healed;
        /// <summary>
        /// Game date read in RefreshList and used for all ages; null when no game is connected,
        /// which makes the ages empty.
        /// </summary>
        private GameDate? today;

        /// <summary>
        /// BuildLayout must run before ShowPlayer(null), which needs teamGroup and transferGroup,
        /// and the theme is applied once every control exists. The timer is disposed with the view
        /// so it stops writing to the game.
        /// </summary>
        internal PlayerView(ProcessMemory memory, A3Game game) : base(memory)
        {
            this.game = game;
            picker = new ClubPicker(countryBox, clubBox);
            picker.Picked += ClubPicked;
            Size = new Size(630, 423);
            Font = new Font("Microsoft Sans Serif", 8.25F);

            BuildLayout();
            A3Theme.Apply(this);
            ShowPlayer(null);
            freezeTimer.Tick += (sender, arguments) => Freeze();
            Disposed += (sender, arguments) => freezeTimer.Dispose();
        }

        protected override string GameDisplayName { get { return "Anstoss-3"; } }

        /// <summary>
        /// May stay null; RefreshList then reads no outcome and RequestTransfer reports that
        /// transfers are unavailable.
        /// </summary>
        internal TransferInjector Transfers { get; set; }

        /// <summary>
        /// Raised only when the user picks a club in the picker, not when ShowClub is called.
        /// </summary>
        internal event Action<ClubKey> ClubChosen;

        /// <summary>
        /// Switching to another club first unchecks the freeze boxes, which stops the timer through
        /// FreezeChanged. Showing the same club again keeps freezing on.
        /// </summary>
        internal void ShowClub(ClubKey? club)
        {
            if (!Equals(club, this.club))
                StopFreezing();
            this.club = club;
            FillClubs();
            RefreshList();
        }

        /// <summary>
        /// Unchecking fires each box's CheckedChanged, so FreezeChanged clears frozenClub and stops
        /// the timer.
        /// </summary>
        internal void StopFreezing()
        {
            freezeCondition.Checked = false;
            freezeFreshness.Checked = false;
        }

        /// <summary>
        /// List text color for youth players; RefreshList applies the injury color afterwards, so
        /// an injured youth player appears dark red.
        /// </summary>
        internal static readonly Color YouthColor = A3Theme.GreenDark;

        private void BuildLayout()
        {
            picker.PlaceIn(this);

            list.SetBounds(4, 30, 236, 389);
            list.View = System.Windows.Forms.View.Details;
            list.FullRowSelect = true;
            list.HideSelection = false;
            list.MultiSelect = false;
            list.Columns.Add("Pos", 34);
            list.Columns.Add("Spieler", 101);
            list.Columns.Add("Stärke", 42);
            list.Columns.Add("Alter", 36);
            // Each selection change redraws the form; with no selection SelectedPlayer returns
            // null and ShowPlayer clears the fields.
            list.SelectedIndexChanged += (sender, arguments) => ShowPlayer(SelectedPlayer());
            Controls.Add(list);

            tabs.SetBounds(246, 4, 380, 386);
            tabs.ItemSize = new Size(62, 18);
            tabs.TabPages.Add(Data1Page());
            tabs.TabPages.Add(Data2Page());
            tabs.TabPages.Add(PositionsPage());
            tabs.TabPages.Add(SkillsPage());
            tabs.TabPages.Add(TraitsPage());
            tabs.TabPages.Add(HealthPage());
            tabs.TabPages.Add(ConditionPage());
            tabs.TabPages.Add(SeasonPage());
            tabs.TabPages.Add(ContractPage());
            tabs.TabPages.Add(PrivatePage());
            tabs.TabPages.Add(TransferPage());
            Controls.Add(tabs);

            save.SetBounds(246, 394, 110, 25);
            save.Click += (sender, arguments) => Save();
            reload.SetBounds(362, 394, 110, 25);
            // Reloading rereads the players from the game, so unsaved edits in the form are lost.
            reload.Click += (sender, arguments) => RefreshList();
            status.SetBounds(478, 398, 148, 20);
            Controls.AddRange(new Control[] { save, reload, status });

            // The heal button is placed by ConditionPage; only its handler is attached here.
            heal.Click += (sender, arguments) => Heal();
        }

        /// <summary>
        /// Adds a full-width group box to the page at the given height and returns it for further
        /// controls.
        /// </summary>
        private static GroupBox Group(TabPage page, string title, int top, int height)
        {
            GroupBox box = new GroupBox { Text = title, Bounds = new Rectangle(6, top, 358, height) };
            page.Controls.Add(box);
            return box;
        }

        /// <summary>
        /// Puts a caption at the left and the input at x 115, then returns the y of the next row,
        /// 26 pixels lower, so calls can be chained.
        /// </summary>
        private static int Row(Control parent, int y, string caption, Control input, int width)
        {
            parent.Controls.Add(new Label { Text = caption, Bounds = new Rectangle(10, y + 3, 100, 18) });
            input.SetBounds(115, y, width, 21);
            parent.Controls.Add(input);
            return y + 26;
        }

        private static Label Caption(string text, int x, int y, int width = 100)
        {
            return new Label { Text = text, Bounds = new Rectangle(x, y, width, 15) };
        }

        /// <summary>
        /// AddName stacks a caption and a full-width text box and moves firstY down by 42 for each
        /// name.
        /// </summary>
        private TabPage Data1Page()
        {
            TabPage page = new TabPage("Daten 1");

            GroupBox first = Group(page, "Persönliche Daten 1", 6, 296);
            int firstY = 18;
            void AddName(string caption, TextBox box)
            {
                first.Controls.Add(Caption(caption, 10, firstY, 100));
                box.SetBounds(10, firstY + 15, 336, 21);
                first.Controls.Add(box);
                firstY += 42;
            }
            AddName("Name", lastNameValue);
            AddName("Künstlername", artistNameValue);
            AddName("Vorname", firstNameValue);
            first.Controls.Add(Caption("Geburtsdatum", 10, firstY + 3, 100));
            birthDay.SetBounds(110, firstY, 46, 21);
            birthMonth.SetBounds(160, firstY, 46, 21);
            birthYear.SetBounds(210, firstY, 62, 21);
            first.Controls.AddRange(new Control[] { birthDay, birthMonth, birthYear });
            foreach (NumericUpDown box in new[] { birthDay, birthMonth, birthYear })
                box.ValueChanged += (sender, arguments) => ageValue.Text = AgeText(EnteredBirthDate());
            firstY += 28;
            firstY = Row(first, firstY, "Stärke", strength, 60);
            // Row has already moved firstY down by 26, so firstY - 23 is the strength row's y + 3,
            // which puts the age on that row.
            first.Controls.Add(Caption("Alter", 200, firstY - 23, 40));
            ageValue.SetBounds(245, firstY - 23, 60, 18);
            first.Controls.Add(ageValue);
            firstY = Row(first, firstY, "Talent", talent, 100);
            firstY = Row(first, firstY, "Starker Fuß", foot, 100);
            firstY = Row(first, firstY, "Rückennummer", shirt, 60);
            first.Controls.Add(Caption("Mannschaft", 200, firstY - 23, 70));
            teamValue.SetBounds(275, firstY - 23, 80, 18);
            first.Controls.Add(teamValue);

            notLoaded.SetBounds(10, 306, 350, 18);
            page.Controls.Add(notLoaded);
            return page;
        }

        // Die zweite Eigenschaft: Abstammung, Aussehen und rechtlicher Stand.

        private TabPage Data2Page()
        {
            TabPage page = new TabPage("Daten 2");

            GroupBox second = Group(page, "Persönliche Daten 2", 6, 346);
            second.Controls.Add(Caption("Nationalität", 10, 18, 200));
            nationality.SetBounds(10, 33, 336, 21);
            second.Controls.Add(nationality);
            second.Controls.Add(Caption("Zweite Nationalität", 10, 60, 200));
            secondNationality.SetBounds(10, 75, 336, 21);
            second.Controls.Add(secondNationality);
            homegrownForeigner.Bounds = new Rectangle(14, 104, 150, 18);
            nationalPlayer.Bounds = new Rectangle(190, 104, 150, 18);
            nationalTeamRetired.Bounds = new Rectangle(14, 126, 330, 18);
            captainRetired.Bounds = new Rectangle(14, 148, 330, 18);
            second.Controls.AddRange(new Control[]
            {
                homegrownForeigner, nationalPlayer, nationalTeamRetired, captainRetired,
            });

            // Options adds only the option controls, one per name and in name order, so the cast
            // returns them indexed like the table.
            skinRadios = Options(second, "Hautfarbe", new Rectangle(10, 174, 100, 108), false, 1,
                                 Tables.SkinColors).Controls.Cast<RadioButton>().ToArray();
            hairTypeRadios = Options(second, "Haartyp", new Rectangle(116, 174, 120, 108), false, 1,
                Tables.HairTypes).Controls.Cast<RadioButton>().ToArray();
            beardChecks = Options(second, "Bart", new Rectangle(242, 174, 104, 108), true, 1,
                                  Tables.Beards).Controls.Cast<CheckBox>().ToArray();
            // Hair colors use four columns; Options fills them column by column.
            hairColorRadios = Options(second, "Haarfarbe", new Rectangle(10, 286, 336, 56), false, 4,
                                      Tables.HairColors).Controls.Cast<RadioButton>().ToArray();

            // Ein asiatischer Spieler hat keinen eigenen Haartyp.
            RadioButton asian = skinRadios[Tables.SkinColors.Length - 1];
            RadioButton special = hairTypeRadios[Tables.HairTypes.Length - 1];
            // With the last hair type unchecked and no other type checked, Save finds index -1 and
            // keeps the stored HairType.
            asian.CheckedChanged += (sender, arguments) =>
            {
                special.Enabled = !asian.Checked;
                if (asian.Checked) special.Checked = false;
            };

            return page;
        }

        /// <summary>
        /// DropDownList allows only list entries, so a SelectedIndex maps directly to a stored
        /// number.
        /// </summary>
        private static ComboBox Combo()
        {
            return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        }

        /// <summary>
        /// Runs only once per view: it returns when the list already has entries or no game is
        /// running. The second list uses the same names with entry 0 labelled "Keine", so both
        /// indexes are country numbers.
        /// </summary>
        private void FillCountries()
        {
            if (nationality.Items.Count > 0 || !IsGameRunning(true)) return;
            List<string> countries = game.ReadCountryNames();
            nationality.Items.AddRange(countries.Cast<object>().ToArray());
            secondNationality.Items.AddRange(countries.Select((name, i) =>
                i == 0 ? "Keine" : name).Cast<object>().ToArray());
        }

        /// <summary>
        /// Lays the options out column by column with rows = ceil(count / columns). Example: 7
        /// names, 4 columns and a width of 336 give rows 2 and a column width of 81, so name 5
        /// lands at x 170, y 32.
        /// </summary>
        private static GroupBox Options(Control parent, string title, Rectangle bounds,
                                        bool checks, int columns, params string[] names)
        {
            GroupBox box = new GroupBox { Text = title, Bounds = bounds };
            int rows = (names.Length + columns - 1) / columns;
            int width = (bounds.Width - 12) / columns;
            for (int i = 0; i < names.Length; i++)
            {
                Rectangle place = new Rectangle(8 + (i / rows) * width,
                                                14 + (i % rows) * 18, width, 18);
                box.Controls.Add(checks ? new CheckBox { Text = names[i], Bounds = place }
                                        : new RadioButton { Text = names[i], Bounds = place });
            }
            parent.Controls.Add(box);
            return box;
        }

        /// <summary>
        /// Every editor position gets a main radio, and every position except the first also gets a
        /// side checkbox.
        /// </summary>
        private TabPage PositionsPage()
        {
            TabPage page = new TabPage("Positionen");
            GroupBox main = new GroupBox { Text = "Hauptposition", Bounds = new Rectangle(6, 6, 180, 250) };
            GroupBox side = new GroupBox { Text = "Nebenposition", Bounds = new Rectangle(190, 6, 174, 250) };

            for (int i = 0; i < Tables.EditorPositions.Length; i++)
            {
                RadioButton mainPosition = new RadioButton
                {
                    Text = Tables.EditorPositionNames[i],
                    Bounds = new Rectangle(10, 20 + i * 22, 168, 18),
                    Tag = Tables.EditorPositions[i],
                };
                // Changing the main position redisplays the shown player's stored skill bits in
                // the keeper or field group, not the current checkbox states.
                mainPosition.CheckedChanged += (sender, arguments) =>
                {
                    if (((RadioButton)sender).Checked)
                        ShowSkills(SelectedPosition(), shown?.Skills ?? 0, shown?.MinusSkills ?? 0);
                };
                positionRadios[i] = mainPosition;
                main.Controls.Add(mainPosition);

                if (i == 0) continue;
                CheckBox sidePosition = new CheckBox
                {
                    Text = Tables.EditorPositionNames[i],
                    Bounds = new Rectangle(10, 20 + (i - 1) * 22, 162, 18),
                    Tag = Tables.EditorPositions[i],
                };
                // A third checked side box unchecks itself at once; the resulting event sees
                // Checked false and does nothing, so at most two stay checked.
                sidePosition.CheckedChanged += (sender, arguments) =>
                {
                    if (((CheckBox)sender).Checked &&
                        sideChecks.Count(c => c.Checked) > 2) ((CheckBox)sender).Checked = false;
                };
                sideChecks[i - 1] = sidePosition;
                side.Controls.Add(sidePosition);
            }
            page.Controls.AddRange(new Control[] { main, side });
            return page;
        }

        /// <summary>
        /// The field and keeper groups sit side by side, and ShowSkills enables only the one
        /// matching the position.
        /// </summary>
        private TabPage SkillsPage()
        {
            TabPage page = new TabPage("Fähigkeiten");
            fieldGroup = SkillGroup("Feldspieler", 6, Tables.FieldSkills, fieldPlus, fieldMinus);
            keeperGroup = SkillGroup("Torwart", 187,
                                     Tables.GoalkeeperSkills, keeperPlus, keeperMinus);
            page.Controls.AddRange(new Control[] { fieldGroup, keeperGroup });
            return page;
        }

        /// <summary>
        /// Fills plus[i] and minus[i] in name order, so checkbox i stands for bit i in SetBits and
        /// GetBits, one row every 18 pixels.
        /// </summary>
        private GroupBox SkillGroup(string title, int x, string[] names,
                                    CheckBox[] plus, CheckBox[] minus)
        {
            GroupBox box = new GroupBox { Text = title, Bounds = new Rectangle(x, 6, 177, 344) };
            box.Controls.Add(Caption("+", 10, 17, 14));
            box.Controls.Add(Caption("−", 30, 17, 14));
            for (int i = 0; i < names.Length; i++)
            {
                int y = 34 + i * 18;
                plus[i] = new CheckBox { Bounds = new Rectangle(8, y, 16, 16) };
                minus[i] = new CheckBox { Bounds = new Rectangle(28, y, 16, 16) };
                box.Controls.Add(plus[i]);
                box.Controls.Add(minus[i]);
                box.Controls.Add(Caption(names[i], 50, y + 2, 122));
            }
            return box;
        }

        /// <summary>
        /// The item order of both lists is the bit order used by SetBits and GetBits.
        /// </summary>
        private TabPage TraitsPage()
        {
            TabPage page = new TabPage("Eig. 1");
            GroupBox traitBox = new GroupBox { Text = "Eigenschaften", Bounds = new Rectangle(6, 6, 177, 344) };
            GroupBox characterBox = new GroupBox { Text = "Charakter", Bounds = new Rectangle(187, 6, 177, 344) };
            traits.SetBounds(8, 18, 161, 318);
            character.SetBounds(8, 18, 161, 318);
            traits.Items.AddRange(Tables.Traits);
            character.Items.AddRange(Tables.Character);
            traitBox.Controls.Add(traits);
            characterBox.Controls.Add(character);
            page.Controls.AddRange(new Control[] { traitBox, characterBox });
            return page;
        }

        /// <summary>
        /// Health radio i stands for the value 1 &lt;&lt; i within HealthTypeMask, and the audience
        /// radios 0, 1 and 2 match the values of Audience.
        /// </summary>
        private TabPage HealthPage()
        {
            TabPage page = new TabPage("Eig. 2");
            GroupBox health = Options(page, "Gesundheitszustand", new Rectangle(6, 6, 177, 186), false,
                                       1, Tables.HealthTypes);
            GroupBox audience = Options(page, "Publikum", new Rectangle(187, 6, 177, 90), false, 1,
                                         "normal", "Liebling", "Haßfigur");
            healthRadios = health.Controls.Cast<RadioButton>().ToArray();
            audienceRadios = audience.Controls.Cast<RadioButton>().ToArray();
            return page;
        }

        /// <summary>
        /// Condition and freshness are shown in whole points and stored in hundredths; morale is
        /// only displayed.
        /// </summary>
        private TabPage ConditionPage()
        {
            TabPage page = new TabPage("Verfassung");
            GroupBox box = Group(page, "Verfassung", 6, 176);
            int y = 20;
            y = Row(box, y, "Kondition", condition, 70);
            y = Row(box, y, "Frische", freshness, 70);
            y = Row(box, y, "Motivation", morale, 70);
            box.Controls.Add(new Label { Text = "0 bis 20, Start 10",
                                         Bounds = new Rectangle(200, y + 3, 150, 18) });
            y = Row(box, y, "Form", formBase, 70);
            // The injury row does not advance y, so the heal button shares its line.
            Row(box, y, "Verletzung", injuryValue, 140);
            heal.SetBounds(270, y, 75, 23);
            box.Controls.Add(heal);

            // teamGroup is excluded when ShowPlayer clears the fields, so the team values survive
            // player changes.
            GroupBox allPlayers = teamGroup = Group(page, "Ganze Mannschaft", 188, 104);
            y = 20;
            freezeCondition.SetBounds(200, y + 1, 100, 20);
            y = Row(allPlayers, y, "Kondition", teamCondition, 70);
            freezeFreshness.SetBounds(200, y + 1, 100, 20);
            y = Row(allPlayers, y, "Frische", teamFreshness, 70);
            teamApply.SetBounds(115, y, 110, 23);
            allPlayers.Controls.AddRange(new Control[]
            {
                freezeCondition, freezeFreshness, teamApply,
            });
            // A default of 100 becomes 10000 when SetTeam or Freeze multiplies by 100.
            teamCondition.Value = 100;
            teamFreshness.Value = 100;
            teamApply.Click += (sender, arguments) => SetTeam();
            freezeCondition.CheckedChanged += (sender, arguments) => FreezeChanged();
            freezeFreshness.CheckedChanged += (sender, arguments) => FreezeChanged();

            return page;
        }

        /// <summary>
        /// Splits the stats over two columns with rows = ceil(count / 2). Example: 9 stats give
        /// rows 5, so stats 5 to 8 go right, in rows 0 to 3.
        /// </summary>
        private TabPage SeasonPage()
        {
            TabPage page = new TabPage("Saison");
            GroupBox box = Group(page, "Saisonstatistik", 6, 340);
            int rows = (SeasonStat.All.Length + 1) / 2;
            for (int i = 0; i < SeasonStat.All.Length; i++)
            {
                int columnX = i < rows ? 10 : 184;
                int y = 16 + (i % rows) * 24;
                box.Controls.Add(new Label { Text = SeasonStat.All[i].Caption,
                    Bounds = new Rectangle(columnX, y + 3, 118, 18) });
                // The maximum is the stat's mask, so any entered value fits into the bits Save
                // replaces.
                seasonStats[i] = Number(0, SeasonStat.All[i].Mask);
                seasonStats[i].SetBounds(columnX + 120, y, 48, 21);
                box.Controls.Add(seasonStats[i]);
            }
            return page;
        }

        private TabPage ContractPage()
        {
            TabPage page = new TabPage("Vertrag");
            GroupBox box = Group(page, "Vertrag", 6, 248);
            int y = 20;
            // Contract adds the unit label at x 200 on the current line and then the captioned
            // row.
            void Contract(string caption, Control input, string unit)
            {
                box.Controls.Add(new Label { Text = unit,
                    Bounds = new Rectangle(200, y + 3, 150, 18) });
                y = Row(box, y, caption, input, 80);
            }
            Contract("Festgehalt", salary, "× 1.000 DM pro Jahr");
            Contract("Auflaufprämie", matchBonus, "× 100 DM pro Spiel");
            Contract("Torprämie", goalBonus, "× 100 DM pro Tor");
            Contract("Ausstiegsklausel", releaseClause, "× 10.000 DM, 0 = keine");
            Contract("Vertrag bis", contractEnd, "30.6. des Jahres");
            y = Row(box, y, "Vertrag gilt", validity, 120);
            foreach (CheckBox option in new[] { clubOption, playerOption, regularPlace })
            {
                option.SetBounds(14, y, 330, 18);
                box.Controls.Add(option);
                y += 22;
            }
            return page;
        }

        /// <summary>
        /// All five child rows are always created; ShowChildRows enables those below the count.
        /// </summary>
        private TabPage PrivatePage()
        {
            TabPage page = new TabPage("Privat");
            GroupBox box = Group(page, "Privat", 6, 340);
            int y = 20;
            y = Row(box, y, "Beziehung", relationship, 120);
            y = Row(box, y, "Stand", relationshipState, 120);
            y = Row(box, y, "Partnerin", partner, 120);
            y = Row(box, y, "Hobby", hobby, 230);
            box.Controls.Add(Caption("Name, Geburtstag", 200, y + 3, 150));
            y = Row(box, y, "Kinder", childCount, 50);
            for (int i = 0; i < 5; i++)
            {
                box.Controls.Add(Caption((i + 1) + ". Kind", 10, y + 3, 100));
                childNames[i] = Combo();
                childNames[i].SetBounds(115, y, 110, 21);
                childDays[i] = Number(0, 31);
                childDays[i].SetBounds(230, y, 36, 21);
                childMonths[i] = Number(0, 12);
                childMonths[i].SetBounds(268, y, 36, 21);
                childYears[i] = Number(0, 3000);
                childYears[i].SetBounds(306, y, 46, 21);
                box.Controls.AddRange(new Control[] { childNames[i], childDays[i],
                                                      childMonths[i], childYears[i] });
                y += 26;
            }
            childCount.ValueChanged += (sender, arguments) => ShowChildRows();
            return page;
        }

        /// <summary>
        /// transferGroup is also excluded from clearing, so a chosen target club and fee carry over
        /// to the next player.
        /// </summary>
        private TabPage TransferPage()
        {
            TabPage page = new TabPage("Wechsel");
            GroupBox box = transferGroup = Group(page, "Wechsel", 6, 214);
            int y = 20;
            y = Row(box, y, "Land", transferCountry, 160);
            y = Row(box, y, "Neuer Verein", transferClub, 230);
            box.Controls.Add(new Label { Text = "× 1.000 DM", Bounds = new Rectangle(200, y + 3, 150, 18) });
            y = Row(box, y, "Ablöse", transferFee, 80);
            transferNow.SetBounds(14, y, 330, 18);
            box.Controls.Add(transferNow);
            y += 26;
            transferRequest.SetBounds(14, y, 130, 25);
            box.Controls.Add(transferRequest);
            transferStatus.SetBounds(14, y + 32, 336, 44);
            box.Controls.Add(transferStatus);
            page.Controls.Add(new Label
            {
                Text = "Der Wechsel geschieht beim nächsten Tagesabschluss mit den "
                     + "Funktionen des Spiels: Kader, Vertrag beim neuen Verein, Ablöse "
                     + "und Meldungen wie bei seinen eigenen Wechseln.",
                Bounds = new Rectangle(10, 228, 352, 60),
            });
            transferListed.SetBounds(14, 292, 350, 18);
            page.Controls.Add(transferListed);
            transferCountry.SelectedIndexChanged += (sender, arguments) => FillTransferClubs();
            transferRequest.Click += (sender, arguments) => RequestTransfer();
            return page;
        }

        // Laden, zeichnen, anzeigen.

        private void RefreshList()
        {
            list.BeginUpdate();
            try
            {
                // The selected player's Index is taken before Clear removes the selection, so the
                // same player can be picked again afterwards.
                int? remember = SelectedPlayer()?.Index;
                list.Items.Clear();
                players = new List<Player>();
                today = null;
                // When no club or game is available, players stays empty and today stays null, so
                // the list and the ages come out empty.
                if (club != null && IsGameRunning(true))
                {
                    FillCountries();
                    // TakeOutcome is read once per reload; None keeps the previous note.
                    TransferInjector.Outcome outcome =
                        Transfers?.TakeOutcome() ?? TransferInjector.Outcome.None;
                    if (outcome != TransferInjector.Outcome.None)
                        transferNote = OutcomeText(outcome);
                    today = game.Today();
                    players = game.ReadPlayers(club.Value);
                }
                foreach (Player player in players)
                {
                    ListViewItem item = new ListViewItem(new[]
                    {
                        Tables.PositionName(player.Position), player.ListName,
                        player.Strength.ToString(), AgeText(player),
                    }) { Tag = player };
                    if (player.IsYouth) item.ForeColor = YouthColor;
                    if (player.IsInjured) item.ForeColor = Color.DarkRed;
                    list.Items.Add(item);
                }
                // Den gerade bearbeiteten Spieler nach dem Neuladen wieder
                // wählen; erst sonst den ersten.
                ListViewItem selected = list.Items.Cast<ListViewItem>()
                    .FirstOrDefault(i => ((Player)i.Tag).Index == remember)
                    ?? (list.Items.Count > 0 ? list.Items[0] : null);
                if (selected != null)
                {
                    // Selecting the item brings the player into the form through the list's
                    // SelectedIndexChanged handler.
                    selected.Selected = true;
                    selected.Focused = true;
                    selected.EnsureVisible();
                }
                else
                {
                    // Ohne ein ausgewähltes Element bleiben die alten Werte im
                    // Formular stehen, und Speichern würde sie zurückschreiben.
                    ShowPlayer(null);
                }
                // "Kein Spiel verbunden" appears only without a club; with a club but no running
                // game the status reads "0 Spieler".
                status.Text = club != null ? players.Count + " Spieler" : "Kein Spiel verbunden";
            }
            finally
            {
                list.EndUpdate();
            }
        }

        /// <summary>
        /// The picker gets the nationality names as country names and the current club only while
        /// the game runs. Refilling transferCountry clears its selection, so ShowTransfer chooses
        /// the player's country again.
        /// </summary>
        private void FillClubs()
        {
            bool running = club != null && IsGameRunning(true);
            if (running) FillCountries();
            picker.Fill(game, nationality.Items.Cast<string>().ToList(),
                        running ? club : null);
            transferCountry.Items.Clear();
            transferCountry.Items.AddRange(picker.Countries.Cast<object>().ToArray());
        }

        /// <summary>
        /// Freezing stops before the club changes, so the timer doesn't keep writing to the old
        /// club.
        /// </summary>
        private void ClubPicked(ClubKey club)
        {
            StopFreezing();
            this.club = club;
            RefreshList();
            ClubChosen?.Invoke(club);
        }

        /// <summary>
        /// The form values are in points and the game gets hundredths, so 85 is sent as 8500.
        /// </summary>
        private void SetTeam()
        {
            if (club == null || !IsGameRunning(false)) return;
            try
            {
                int count = game.SetTeamFitness(club.Value,
                                                (int)teamCondition.Value * 100,
                                                (int)teamFreshness.Value * 100);
                Logger.Debug("Kondition/Frische für " + count + " Spieler von " + club.Value + " gesetzt");
                RefreshList();
                // Set after RefreshList because RefreshList overwrites the status with the player
                // count.
                status.Text = count + " Spieler geändert";
            }
            catch (Exception exception)
            {
                Logger.Error("Mannschaftswerte konnten nicht gesetzt werden", exception);
                status.Text = "Fehler beim Speichern";
            }
        }

        private void FreezeChanged()
        {
            // Der Zeitgeber arbeitet auf dem Verein, auf dem man die Haken gesetzt
            // hat; wer auf einen anderen wechselt, hat die Haken vorher abgenommen
            // (StopFreezing beim Wechsel).
            bool wanted = freezeCondition.Checked || freezeFreshness.Checked;
            // frozenClub is fixed by the first checked box; checking the second box later keeps
            // the same club.
            if (wanted && frozenClub == null) frozenClub = club;
            if (!wanted) frozenClub = null;
            freezeTimer.Enabled = wanted && frozenClub != null;
            // Freeze runs at once, so the values apply without waiting for the first tick.
            if (freezeTimer.Enabled) Freeze();
        }

        /// <summary>
        /// Passes null for a box that isn't checked. A failure is only logged, the timer keeps
        /// running and the next tick tries again.
        /// </summary>
        private void Freeze()
        {
            if (frozenClub == null || !IsGameRunning(true)) return;
            try
            {
                game.SetTeamFitness(frozenClub.Value,
                    freezeCondition.Checked ? (int?)teamCondition.Value * 100 : null,
                    freezeFreshness.Checked ? (int?)teamFreshness.Value * 100 : null);
            }
            catch (Exception exception)
            {
                Logger.Warn("Einfrieren fehlgeschlagen", exception);
            }
        }

        private string AgeText(Player player)
        {
            return AgeText(player.BirthDate);
        }

        /// <summary>
        /// Returns an empty text when no game date is known or the birth date is not IsValid.
        /// </summary>
        private string AgeText(GameDate birth)
        {
            return today != null && birth.IsValid ? birth.AgeOn(today.Value).ToString() : "";
        }

        /// <summary>
        /// Can produce a date with zero parts; Save checks it with Exists.
        /// </summary>
        private GameDate EnteredBirthDate()
        {
            return new GameDate((int)birthYear.Value, (int)birthMonth.Value, (int)birthDay.Value);
        }

        private Player SelectedPlayer()
        {
            return list.SelectedItems.Count > 0 ? (Player)list.SelectedItems[0].Tag : null;
        }

        /// <summary>
        /// With null, the player fields are cleared and disabled, but the team and transfer groups
        /// are kept. Otherwise each field is copied in. Out-of-range list values become index -1,
        /// and Save then keeps the stored value because it writes only indexes of 0 or more.
        /// </summary>
        private void ShowPlayer(Player player)
        {
            shown = player;
            // A pending heal belongs only to the player it was made for, so it is dropped on every
            // change.
            healed = null;
            bool active = player != null;
            tabs.Enabled = active;
            save.Enabled = active;
            if (player == null)
            {
                ClearAllFields(tabs, new HashSet<Control> { teamGroup, transferGroup });
                ageValue.Text = "";
                teamValue.Text = "";
                notLoaded.Visible = false;
                injuryValue.Text = "";
                morale.Text = "";
                birthDay.Value = birthMonth.Value = birthYear.Value = 0;
                return;
            }

            lastNameValue.Text = player.LastName;
            firstNameValue.Text = player.FirstName;
            notLoaded.Visible = !player.HasWorkingCopy;
            birthDay.Value = player.BirthDate.IsValid ? player.BirthDate.Day : 0;
            birthMonth.Value = player.BirthDate.IsValid ? player.BirthDate.Month : 0;
            // SetNumber clamps the year into 0 to 3000 and also refreshes the text.
            SetNumber(birthYear, player.BirthDate.IsValid ? player.BirthDate.Year : 0);
            ageValue.Text = AgeText(player);
            teamValue.Text = Tables.Team(player.YouthTeam);
            nationality.SelectedIndex = Clamp(player.Nationality, nationality.Items.Count);
            secondNationality.SelectedIndex = Clamp(player.SecondNationality, secondNationality.Items.Count);
            artistNameValue.Text = player.ArtistName;
            // A stored value outside the table leaves every radio unchecked, and Save then keeps
            // the stored value.
            for (int i = 0; i < skinRadios.Length; i++) skinRadios[i].Checked = i == player.SkinColor;
            for (int i = 0; i < hairColorRadios.Length; i++) hairColorRadios[i].Checked = i == player.HairColor;
            for (int i = 0; i < hairTypeRadios.Length; i++) hairTypeRadios[i].Checked = i == player.HairType;
            SetBits(beardChecks, player.Beard);
            homegrownForeigner.Checked = player.HomegrownForeigner;
            nationalPlayer.Checked = player.NationalPlayer;
            nationalTeamRetired.Checked = (player.NationalTeam & StatusFlag.NationalTeamRetired) != 0;
            transferListed.Checked = player.OnTransferList;
            captainRetired.Checked = player.CaptainRetired;
            int audience = Audience(player);
            for (int i = 0; i < audienceRadios.Length; i++) audienceRadios[i].Checked = i == audience;

            foreach (RadioButton position in positionRadios)
                position.Checked = (int)position.Tag == player.Position;
            foreach (CheckBox side in sideChecks)
                side.Checked = (int)side.Tag == player.SidePosition1 || (int)side.Tag == player.SidePosition2;
            SetNumber(strength, player.Strength);
            talent.SelectedIndex = Clamp(player.Talent, talent.Items.Count);
            // Hundredths are cut to points: 8750 shows as 87.
            SetNumber(condition, player.Condition / 100);
            SetNumber(freshness, player.Freshness / 100);
            morale.Text = player.Morale.ToString();
            SetNumber(formBase, player.FormBase);
            int health = player.Health & Tables.HealthTypeMask;
            // A radio is checked only when the health bits equal exactly one 1 << i; with zero or
            // several bits none is checked and Save keeps Health.
            for (int i = 0; i < healthRadios.Length; i++) healthRadios[i].Checked = health == 1 << i;
            foot.SelectedIndex = player.Foot >= 1 && player.Foot <= 3 ? player.Foot - 1 : -1;
            SetNumber(shirt, player.ShirtNumber);
            ShowInjury(player);
            // Called again with the stored position, so the skill boxes also match the player when
            // no radio's Tag equals that position.
            ShowSkills(player.Position, player.Skills, player.MinusSkills);
            SetBits(traits, player.Traits);
            SetBits(character, player.Character);

            SetNumber(salary, player.Salary);
            SetNumber(matchBonus, player.MatchBonus);
            SetNumber(goalBonus, player.GoalBonus);
            SetNumber(releaseClause, player.ReleaseClause);
            SetNumber(contractEnd, player.ContractEndYear);
            validity.SelectedIndex = player.ContractFlags & ContractFlag.ValidityMask;
            clubOption.Checked = (player.ContractFlags & ContractFlag.ClubOption) != 0;
            playerOption.Checked = (player.ContractFlags & ContractFlag.PlayerOption) != 0;
            regularPlace.Checked = (player.ContractFlags & ContractFlag.RegularPlace) != 0;
            relationship.SelectedIndex = player.Relationship & Tables.RelationshipMask;
            // The state sits in the bits above the relationship, shifted down by
            // RelationshipStateShift before use as an index.
            relationshipState.SelectedIndex = Clamp((player.Relationship & Tables.RelationshipStateMask) >> Tables.RelationshipStateShift,
                                                    relationshipState.Items.Count);
            ShowPrivateNames(player);
            hobby.SelectedIndex = Clamp(player.Hobby, hobby.Items.Count);
            for (int i = 0; i < SeasonStat.All.Length; i++)
                SetNumber(seasonStats[i], player.SeasonStats[i] & SeasonStat.All[i].Mask);
            ShowTransfer(player);
        }

        private void ShowTransfer(Player player)
        {
            // Voreingestellt ist der Wechsel ins bisherige Land.
            if (transferCountry.SelectedIndex < 0)
            {
                transferNow.Checked = true;
                transferCountry.SelectedItem = transferCountry.Items.Cast<ClubChoice>()
                    .FirstOrDefault(c => c.Club.Country == player.ClubCountry);
            }
            if (transferClub.SelectedIndex < 0 && transferClub.Items.Count > 0)
                transferClub.SelectedIndex = 0;
            // Rewrites the fee through SetNumber so the shown text matches the clamped value.
            SetNumber(transferFee, (int)transferFee.Value);
            // A request pending for this player's Index wins over the last outcome note.
            transferStatus.Text = Transfers?.PendingPlayer() == player.Index
                ? "Wechsel angefordert, er geschieht beim nächsten Tagesabschluss."
                : transferNote;
        }

        /// <summary>
        /// Lists the picker's clubs for the chosen country and preselects the first.
        /// </summary>
        private void FillTransferClubs()
        {
            transferClub.Items.Clear();
            if (transferCountry.SelectedItem is ClubChoice country)
                transferClub.Items.AddRange(picker.ClubsOf(country.Club.Country).Cast<object>().ToArray());
            if (transferClub.Items.Count > 0) transferClub.SelectedIndex = 0;
        }

        /// <summary>
        /// Here club is the chosen target, not the field. The fee is entered in thousands, so 1500
        /// is sent as 1500000, and the player's own club is built from his ClubCountry and
        /// ClubNumber.
        /// </summary>
        private void RequestTransfer()
        {
            if (!(transferClub.SelectedItem is ClubChoice club) || shown == null ||
                !IsGameRunning(false)) return;
            if (Transfers == null)
            {
                transferStatus.Text = "Wechsel nicht verfügbar";
                return;
            }
            ClubKey ownClub = new ClubKey(shown.ClubCountry, shown.ClubNumber);
            var result = Transfers.Request(shown.Index, ownClub, club.Club,
                (int)transferFee.Value * 1000, transferNow.Checked);
            // Clears the old outcome so ShowTransfer doesn't show it again.
            transferNote = "";
            transferStatus.Text =
                result == TransferInjector.RequestResult.SameClub
                    ? "Der Spieler spielt schon bei diesem Verein."
                    : result != TransferInjector.RequestResult.Requested
                    ? "Wechsel nicht möglich: Der Code des Spiels ist nicht wie erwartet."
                    : "Wechsel zu " + club.Text + " angefordert, er geschieht beim "
                        + "nächsten Tagesabschluss.";
        }

        /// <summary>
        /// Maps a finished request to a note; None and any other value give an empty text.
        /// </summary>
        private static string OutcomeText(TransferInjector.Outcome outcome)
        {
            switch (outcome)
            {
                case TransferInjector.Outcome.SquadFull:
                    return "Der letzte angeforderte Wechsel fiel aus: Der neue Verein "
                         + "hatte schon 35 Spieler.";
                case TransferInjector.Outcome.NotInClub:
                    return "Der letzte angeforderte Wechsel fiel aus: Der Spieler war "
                         + "nicht mehr beim alten Verein.";
                case TransferInjector.Outcome.Done:
                    return "Der letzte angeforderte Wechsel wurde ausgeführt.";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Copies the partner and the active child rows into edited; rows at or above the count
        /// keep edited's entries. Unchanged children pass even when their dates don't Exist.
        /// Otherwise dates must Exist and names must differ: names 3 and 3 with two children give
        /// one distinct value and fail. False means the status is already set.
        /// </summary>
        private bool ReadChildren(Player edited)
        {
            // An unselected partner (-1) leaves the stored partner.
            if (partner.SelectedIndex >= 0) edited.Partner = partner.SelectedIndex;
            int children = (int)childCount.Value;
            for (int i = 0; i < children; i++)
            {
                if (childNames[i].SelectedIndex >= 0) edited.ChildNames[i] = childNames[i].SelectedIndex;
                edited.ChildBirthDates[i] = ChildDate(i);
            }
            edited.ChildCount = children;
            if (children == shown.ChildCount &&
                edited.ChildNames.SequenceEqual(shown.ChildNames) &&
                edited.ChildBirthDates.SequenceEqual(shown.ChildBirthDates)) return true;
            if (edited.ChildBirthDates.Take(children).Any(d => !d.Exists))
                status.Text = "Ungültiges Geburtsdatum eines Kindes";
            else if (edited.ChildNames.Take(children).Distinct().Count() < children)
                status.Text = "Kinder brauchen verschiedene Namen";
            else return true;
            return false;
        }

        /// <summary>
        /// The name list is read only when NameCountry changes and is then shared by all later
        /// players. showingChildren wraps the count change, and ShowChildRows is called directly
        /// because an unchanged count raises no ValueChanged.
        /// </summary>
        private void ShowPrivateNames(Player player)
        {
            if (firstNamesOf != player.NameCountry)
            {
                object[] names = game.ReadFirstNameList(player.NameCountry).Cast<object>().ToArray();
                foreach (ComboBox box in new[] { partner }.Concat(childNames))
                {
                    box.Items.Clear();
                    box.Items.AddRange(names);
                }
                firstNamesOf = player.NameCountry;
            }
            partner.SelectedIndex = Clamp(player.Partner, partner.Items.Count);
            for (int i = 0; i < 5; i++)
            {
                childNames[i].SelectedIndex = Clamp(player.ChildNames[i], childNames[i].Items.Count);
                SetChildDate(i, player.ChildBirthDates[i]);
            }
            showingChildren = true;
            SetNumber(childCount, player.ChildCount);
            ShowChildRows();
            showingChildren = false;
        }

        /// <summary>
        /// Enables the rows below the count. A row the user newly activates whose date doesn't
        /// Exist gets today's date and the first name index not used by the other active rows:
        /// count 1 to 2 with row 0 at name 0 gives row 1 name 1.
        /// </summary>
        private void ShowChildRows()
        {
            int children = (int)childCount.Value;
            for (int i = 0; i < 5; i++)
            {
                bool active = i < children;
                foreach (Control control in new Control[] { childNames[i], childDays[i],
                                                            childMonths[i], childYears[i] })
                    control.Enabled = active;
                if (!active || showingChildren) continue;
                if (!ChildDate(i).Exists)
                {
                    if (today != null) SetChildDate(i, today.Value);
                    var taken = Enumerable.Range(0, children).Where(j => j != i)
                                          .Select(j => childNames[j].SelectedIndex).ToArray();
                    childNames[i].SelectedIndex = Enumerable.Range(0, childNames[i].Items.Count)
                        .Where(n => !taken.Contains(n)).DefaultIfEmpty(-1).First();
                }
            }
        }

        private GameDate ChildDate(int i)
        {
            return new GameDate((int)childYears[i].Value, (int)childMonths[i].Value,
                                (int)childDays[i].Value);
        }

        /// <summary>
        /// Stores 0 in all three boxes for a date that is not IsValid, the same encoding ChildDate
        /// reads back.
        /// </summary>
        private void SetChildDate(int i, GameDate date)
        {
            childDays[i].Value = date.IsValid ? date.Day : 0;
            childMonths[i].Value = date.IsValid ? date.Month : 0;
            SetNumber(childYears[i], date.IsValid ? date.Year : 0);
        }

        /// <summary>
        /// Remaining days appear only with a working copy; otherwise the flags decide. Heal is
        /// enabled for injured or groggy players.
        /// </summary>
        private void ShowInjury(Player player)
        {
            if (player.HasWorkingCopy && player.InjuryDays > 0)
                injuryValue.Text = "noch " + player.InjuryDays + " Tage (Art "
                                   + player.InjuryType + ")";
            else if (player.IsInjured) injuryValue.Text = "verletzt";
            else if (player.Groggy) injuryValue.Text = "angeschlagen";
            else injuryValue.Text = "gesund";
            heal.Enabled = player.IsInjured || player.Groggy;
        }

        private void ShowSkills(int position, int plusBits, int minusBits)
        {
            // Position 1 is the goalkeeper. Skills and MinusSkills hold either the keeper bits or the
            // field bits, and the other group is cleared and disabled.
            bool goalkeeper = position == Tables.Goalkeeper;
            fieldGroup.Enabled = !goalkeeper;
            keeperGroup.Enabled = goalkeeper;
            // The group not in use gets zero bits, so no stale checks remain; Save reads only the
            // group matching the position.
            SetBits(fieldPlus, goalkeeper ? 0 : plusBits);
            SetBits(fieldMinus, goalkeeper ? 0 : minusBits);
            SetBits(keeperPlus, goalkeeper ? plusBits : 0);
            SetBits(keeperMinus, goalkeeper ? minusBits : 0);
        }

        /// <summary>
        /// Changes only a clone; nothing reaches the game until Save, which starts from healed.
        /// </summary>
        private void Heal()
        {
            if (shown == null) return;
            healed = shown.Clone();
            healed.InjuryDays = 0;
            healed.RecordInjured = false;
            healed.Groggy = false;
            ShowInjury(healed);
            injuryValue.Text = "gesund (nach Speichern)";
        }

        private void Save()
        {
            if (shown == null || !IsGameRunning(false)) return;
            // Starting from a clone keeps every field the form does not show.
            Player edited = (healed ?? shown).Clone();

            edited.LastName = lastNameValue.Text;
            edited.FirstName = firstNameValue.Text;
            edited.ArtistName = artistNameValue.Text;
            edited.BirthDate = EnteredBirthDate();
            // Only a changed date is checked, so a stored date that doesn't Exist can be saved
            // unchanged.
            if (!edited.BirthDate.Equals(shown.BirthDate) && !edited.BirthDate.Exists)
            {
                status.Text = "Ungültiges Geburtsdatum";
                return;
            }
            // Runs before the other fields so an invalid child entry stops the save with its own
            // status text.
            if (!ReadChildren(edited)) return;

            edited.Position = SelectedPosition();
            if (nationality.SelectedIndex >= 0)
                edited.Nationality = nationality.SelectedIndex;
            if (secondNationality.SelectedIndex >= 0)
                edited.SecondNationality = secondNationality.SelectedIndex;
            int skin = Array.FindIndex(skinRadios, r => r.Checked);
            if (skin >= 0) edited.SkinColor = skin;
            int hairColor = Array.FindIndex(hairColorRadios, r => r.Checked);
            if (hairColor >= 0) edited.HairColor = hairColor;
            int hairType = Array.FindIndex(hairTypeRadios, r => r.Checked);
            if (hairType >= 0) edited.HairType = hairType;
            edited.Beard = GetBits(beardChecks);
            edited.HomegrownForeigner = homegrownForeigner.Checked;
            edited.NationalPlayer = nationalPlayer.Checked;
            edited.CaptainRetired = captainRetired.Checked;
            // Both flags share the NationalTeam field; each is set or cleared on its own and the
            // other bits are kept.
            edited.NationalTeam = nationalTeamRetired.Checked
                ? edited.NationalTeam | StatusFlag.NationalTeamRetired : edited.NationalTeam & ~StatusFlag.NationalTeamRetired;
            edited.NationalTeam = transferListed.Checked
                ? edited.NationalTeam | StatusFlag.OnTransferList : edited.NationalTeam & ~StatusFlag.OnTransferList;
            // Side positions come in checkbox order, at most two because of the limit in
            // PositionsPage; a missing one is stored as 0.
            int[] sides = sideChecks.Where(c => c.Checked).Select(c => (int)c.Tag).ToArray();
            edited.SidePosition1 = sides.Length >= 1 ? sides[0] : 0;
            edited.SidePosition2 = sides.Length >= 2 ? sides[1] : 0;
            edited.Strength = (int)strength.Value;
            // No talent selected (-1) is stored as 0.
            edited.Talent = Math.Max(talent.SelectedIndex, 0);
            // Kondition und Frische liegen in hundertsteln; die Oberfläche zeigt
            // ganze Punkte, ein unveränderter Wert bleibt genau.
            edited.Condition = KeepHundredths(shown.Condition, (int)condition.Value);
            edited.Freshness = KeepHundredths(shown.Freshness, (int)freshness.Value);
            if (foot.SelectedIndex >= 0) edited.Foot = foot.SelectedIndex + 1;
            edited.ShirtNumber = (int)shirt.Value;
            // The skill bits are read from the group matching the position being saved, which may
            // differ from the loaded one.
            bool goalkeeper = edited.Position == Tables.Goalkeeper;
            edited.Skills = GetBits(goalkeeper ? keeperPlus : fieldPlus);
            edited.MinusSkills = GetBits(goalkeeper ? keeperMinus : fieldMinus);
            edited.Traits = GetBits(traits);
            edited.Character = GetBits(character);

            edited.Salary = (int)salary.Value;
            edited.MatchBonus = (int)matchBonus.Value;
            edited.GoalBonus = (int)goalBonus.Value;
            edited.ReleaseClause = (int)releaseClause.Value;
            edited.ContractEndYear = (int)contractEnd.Value;
            // Clears only the validity bits and the three option bits and keeps the rest; validity
            // occupies the bits of ValidityMask.
            int flags = edited.ContractFlags & ~(ContractFlag.RegularPlace | ContractFlag.ClubOption | ContractFlag.PlayerOption | ContractFlag.ValidityMask);
            flags |= Math.Max(validity.SelectedIndex, 0);
            if (clubOption.Checked) flags |= ContractFlag.ClubOption;
            if (playerOption.Checked) flags |= ContractFlag.PlayerOption;
            if (regularPlace.Checked) flags |= ContractFlag.RegularPlace;
            edited.ContractFlags = flags;

            int audience = Array.FindIndex(audienceRadios, r => r.Checked);
            // Written only when the choice differs from what Audience derives. Reputation becomes
            // 1, 2 or 3, which Audience reads back as normal, darling and hated.
            if (audience >= 0 && audience != Audience(shown))
            {
                edited.Reputation = audience + 1;
                edited.Flags = (edited.Flags & ~(CrowdFlag.Darling | CrowdFlag.Hated)) |
                    (audience == 1 ? CrowdFlag.Darling : audience == 2 ? CrowdFlag.Hated : 0);
            }
            // The relationship index goes into the bits of RelationshipMask, and the state is
            // shifted into RelationshipStateMask only when one is selected.
            int relation = edited.Relationship & ~Tables.RelationshipMask;
            relation |= Math.Max(relationship.SelectedIndex, 0);
            if (relationshipState.SelectedIndex >= 0)
                relation = (relation & ~Tables.RelationshipStateMask) | (relationshipState.SelectedIndex << Tables.RelationshipStateShift);
            edited.Relationship = relation;
            if (hobby.SelectedIndex >= 0) edited.Hobby = hobby.SelectedIndex;
            for (int i = 0; i < SeasonStat.All.Length; i++)
                edited.SeasonStats[i] = edited.SeasonStats[i] & ~SeasonStat.All[i].Mask
                                        | (int)seasonStats[i].Value;
            // Compared with the clamped stored value, so an out-of-range FormBase left untouched
            // isn't overwritten: stored -5 shows 0 and stays -5.
            if ((int)formBase.Value != Math.Min(Math.Max(shown.FormBase, 0), Tables.MaxFormBase))
                edited.FormBase = (int)formBase.Value;
            int shownHealth = Array.FindIndex(healthRadios, r => r.Checked);
            if (shownHealth >= 0 && (edited.Health & Tables.HealthTypeMask) != 1 << shownHealth)
                edited.Health = (edited.Health & ~Tables.HealthTypeMask) | (1 << shownHealth);

            string state;
            try
            {
                // The game gets both the old and the new state.
                game.SavePlayer(shown, edited);
                Logger.Debug("Spieler " + edited.Index + " (" + edited.FullName + ") gespeichert");
                state = "Gespeichert";
            }
            catch (Exception exception)
            {
                Logger.Error("Spieler konnte nicht gespeichert werden", exception);
                state = "Fehler beim Speichern";
            }
            // The reload reselects the same player by Index and overwrites the status, so the
            // result is set after it.
            RefreshList();
            status.Text = state;
        }

        /// <summary>
        /// The flags take precedence over Reputation: Darling gives 1 even with Reputation 3, and
        /// no flags with Reputation 3 give 2.
        /// </summary>
        private static int Audience(Player player)
        {
            return player.Darling ? 1 : player.Hated ? 2 : player.Reputation == 2 ? 1
                   : player.Reputation == 3 ? 2 : 0;
        }

        /// <summary>
        /// Without a checked radio the shown player's position is used, or 1 when no player is
        /// shown.
        /// </summary>
        private int SelectedPosition()
        {
            return positionRadios.Where(r => r.Checked).Select(r => (int)r.Tag)
                                 .DefaultIfEmpty(shown?.Position ?? 1).First();
        }

        // Hilfsfunktionen.

        private static int KeepHundredths(int original, int shownValue)
        {
            return shownValue != original / 100 ? shownValue * 100 : original;
        }

        private static ComboBox DropDown(IEnumerable<string> items)
        {
            ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            box.Items.AddRange(items.Cast<object>().ToArray());
            return box;
        }

        private static TextBox NameBox()
        {
            // Names are limited to 20 characters.
            return new TextBox { MaxLength = 20 };
        }

        private static NumericUpDown Number(int min, int max)
        {
            return new NumericUpDown { Minimum = min, Maximum = max };
        }

        /// <summary>
        /// Clamps into the box's range, so 120 in a 0 to 100 box becomes 100, and sets the text so
        /// the box shows the new value.
        /// </summary>
        private static void SetNumber(NumericUpDown number, int value)
        {
            number.Value = Math.Min(Math.Max(value, (int)number.Minimum), (int)number.Maximum);
            number.Text = number.Value.ToString();
        }

        /// <summary>
        /// Returns -1 for an index outside the list, which leaves the combo box with no selection.
        /// </summary>
        private static int Clamp(int index, int count)
        {
            return index >= 0 && index < count ? index : -1;
        }

        /// <summary>
        /// Item i shows bit i; bits at or above the item count aren't shown, and GetBits returns
        /// them as zero.
        /// </summary>
        private static void SetBits(CheckedListBox box, int bits)
        {
            for (int i = 0; i < box.Items.Count; i++) box.SetItemChecked(i, (bits & 1 << i) != 0);
        }

        /// <summary>
        /// Builds the value from the checked indexes, so the result holds no bits beyond the item
        /// count.
        /// </summary>
        private static int GetBits(CheckedListBox box)
        {
            int bits = 0;
            foreach (int index in box.CheckedIndices) bits |= 1 << index;
            return bits;
        }

        /// <summary>
        /// Checkbox i shows bit i, the same rule as for the list version.
        /// </summary>
        private static void SetBits(CheckBox[] boxes, int bits)
        {
            for (int i = 0; i < boxes.Length; i++) boxes[i].Checked = (bits & 1 << i) != 0;
        }

        private static int GetBits(CheckBox[] boxes)
        {
            int bits = 0;
            for (int i = 0; i < boxes.Length; i++) if (boxes[i].Checked) bits |= 1 << i;
            return bits;
        }
    }
}
