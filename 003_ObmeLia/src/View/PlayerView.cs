/*
 * Picks a club and lists the players of its squad, its youth or the next opponent, then edits one
 * player's record in the running game's memory. The constructor builds one Field per record value,
 * each with its offset, byte size, input and a Show/Store pair that converts between raw and shown
 * values. ShowPlayer reads the whole record, fills every Field and fixes Raw and Loaded. Save then
 * writes back only the changed fields, to the record and to the player's cache copy, and also
 * handles renames, injury days and youth age groups. Save depends on that earlier load. The
 * transfer page puts the shown player on the transfer list or hands a transfer request to
 * TransferInjector.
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
using AddressKey = ObmeLia.Model.PlayerEnums.AddressKey;
using AddressType = ObmeLia.Model.PlayerEnums.AddressType;

namespace ObmeLia.View
{
    /// <summary>
    /// The players of the own club, the next opponent, the youth and any other club: a list and an
    /// editor of the player record's fields, renames through the name pool, youth age groups, the
    /// transfer list and transfers or loans through the game's own market processing.
    /// </summary>
    public class PlayerView : EntityView
    {
        /// <summary>
        /// The back colour of amateurs in the squad list; LeagueView paints its bracket rows with
        /// it too.
        /// </summary>
        internal static readonly Color AmateurBackColor = Color.FromArgb(255, 250, 205);

        /// <summary>
        /// Not known from the code: where the record's fields lie in a player's cache copy.
        /// ClubSquads finds the copy by the player id at its start, and the record keeps that id at
        /// +4, so a record field at f is taken to lie at copy + f - 4 (the names at +0/+2 then lie
        /// before the copy and are not written there). It must match the game's player cache.
        /// </summary>
        internal const uint CacheCopyRecordOffset = 4;

        /// <summary>The name lengths the save-game editor allows for a player.</summary>
        private const int FirstnameLength = 9;
        /// <summary>
        /// Both name lengths become the MaxLength of the name text boxes, so longer names can't be
        /// typed.
        /// </summary>
        private const int LastnameLength = 15;

        /// <summary>
        /// Shown right after a request and again by ShowTransferOutcome while the request is still
        /// pending.
        /// </summary>
        private const string TransferRequested = "Angefordert: Das Spiel führt den Wechsel bei seinem nächsten Transfertermin aus.";

        /// <summary>
        /// Name pool entries are read, searched and appended with this single-byte encoding.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        private readonly ComboBox countryInput, clubInput;
        /// <summary>
        /// Drives the country and club combos at the top; its Picked event reaches ClubPicked.
        /// </summary>
        private readonly ClubSelection clubSelection;
        private readonly ListView playerList;
        private readonly TabControl tabControl;
        private readonly TextBox firstnameInput, lastnameInput, injuredDaysInput;
        private readonly Label idValue, status, transferStatus;
        private readonly Button saveButton, reloadButton;
        /// <summary>
        /// Filled once in the constructor by Number, Choice, Flags and the doping box; ShowPlayer
        /// loads each entry from the record and Save writes back each changed one.
        /// </summary>
        private readonly List<Field> fields = new List<Field>();

        // Transfers
        private readonly ClubSelection transferSelection;
        private readonly ComboBox transferClubInput, transferKindInput;
        private readonly TextBox transferFeeInput, transferBuyPriceInput;
        private readonly CheckBox transferImmediateInput;
        private readonly TabPage transferPage;

        /// <summary>
        /// Together with club, this says which list is shown; ShowClub sets both and ShowList reads
        /// them.
        /// </summary>
        private AddressType type = AddressType.OWN;
        private ClubSquads.Entry club;
        /// <summary>
        /// Null while no player is loaded and during a load; Save and the transfer actions do
        /// nothing without it.
        /// </summary>
        private ushort? shownId;
        /// <summary>
        /// The names as loaded; Rename leaves a name alone when its normalized text equals these.
        /// </summary>
        private string shownFirstname, shownLastname;
        private ushort shownInjuredDays;
        /// <summary>
        /// The game's reference year, read in ShowPlayer; the age, contract and club-year
        /// conversions depend on it.
        /// </summary>
        private int year;
        /// <summary>
        /// True while ShowList sets the combos by code, so ClubPicked ignores any pick raised
        /// meanwhile.
        /// </summary>
        private bool showing;
        /// <summary>
        /// Null when GameCalendar.Read returns none; the vulnerability conversion then passes raw
        /// values through and the injury-day box is disabled.
        /// </summary>
        private GameCalendar calendar;

        /// <summary>
        /// Raised after a user pick, with the club and the list type shown for it (TRAINEE or
        /// CLUB).
        /// </summary>
        internal event Action<ClubSquads.Entry, AddressType> ClubChosen;

        /// <summary>The club last picked in the club combos; null until one is picked.</summary>
        internal ClubSquads.Entry ChosenClub { get; private set; }

        /// <summary>
        /// Builds every control in code: club combos and player list on the left, the record tabs
        /// on the right, the transfer page, and the reload and save buttons with a status line.
        /// </summary>
        public PlayerView(ProcessMemory memory, ProcessController controller) : base(memory, controller)
        {
            Name = "PlayerView";
            Size = new Size(630, 423);
            Font = new Font("Microsoft Sans Serif", 8.25F);
            BackgroundImage = Resources.TabControl;
            // ShownPlayer uses this controller to build the Player that the transfer list and
            // TransferInjector take.
            playerController = new PlayerController(memory);

            countryInput = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(20, 13), Size = new Size(110, 21) };
            clubInput = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(136, 13), Size = new Size(150, 21) };
            clubSelection = new ClubSelection(countryInput, clubInput);
            clubSelection.Picked += ClubPicked;

            playerList = new ListView
            {
                View = System.Windows.Forms.View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false,
                Location = new Point(20, 40), Size = new Size(266, 345),
            };
            string[] columns = { "Name", "Pos.", "Stärke", "Alter" };
            int[] widths = { 140, 40, 42, 38 };
            // Only the name column is left-aligned; the number columns are right-aligned.
            for (int i = 0; i < columns.Length; i++)
                playerList.Columns.Add(columns[i], widths[i], i == 0 ? HorizontalAlignment.Left : HorizontalAlignment.Right);
            // Every selection change reloads the editor; with no selection, ShowPlayer(null)
            // clears and disables it.
            playerList.SelectedIndexChanged += (s, e) => ShowPlayer(SelectedId);

            tabControl = new TabControl { Name = "PlayerTabControl", Location = new Point(292, 13), Size = new Size(322, 372), Multiline = true };

            var general = AddPage("Allgemein");
            idValue = new Label { Location = new Point(125, 9), AutoSize = true };
            general.Controls.Add(new Label { Text = "Nummer", Location = new Point(6, 9), AutoSize = true });
            general.Controls.Add(idValue);
            firstnameInput = new TextBox { Location = new Point(125, 30), Size = new Size(120, 20), MaxLength = FirstnameLength };
            lastnameInput = new TextBox { Location = new Point(125, 54), Size = new Size(120, 20), MaxLength = LastnameLength };
            general.Controls.Add(new Label { Text = "Vorname", Location = new Point(6, 33), AutoSize = true });
            general.Controls.Add(new Label { Text = "Nachname", Location = new Point(6, 57), AutoSize = true });
            general.Controls.AddRange(new Control[] { firstnameInput, lastnameInput });
            // y is the top of the next row; Number and Choice add 24 per row.
            int y = 78;
            // The age is stored as the birth year, counted back from the game's current year.
            Number(general, ref y, AddressKey.AGE, "Alter", Settings.PlayerRecordAgeOffset, 2,
                raw => year - raw, (shown, raw) => year - shown, ByteMax255_TextChanged);
            Number(general, ref y, AddressKey.LEVEL, "Stärke", Settings.PlayerRecordLevelOffset, 1);
            Choice(general, ref y, AddressKey.POSITION, "Position", Settings.PlayerRecordPositionOffset, typeof(PlayerEnums.Position));
            Choice(general, ref y, AddressKey.SECONDARY_1, "Nebenposition 1", Settings.PlayerRecordPositionOffset + 1, typeof(PlayerEnums.Position));
            Choice(general, ref y, AddressKey.SECONDARY_2, "Nebenposition 2", Settings.PlayerRecordPositionOffset + 2, typeof(PlayerEnums.Position));
            // The country sits in the low 7 bits; bit 7 is kept as read.
            Choice(general, ref y, AddressKey.NATIONALITY, "Nationalität", Settings.PlayerRecordNationalityOffset, typeof(PlayerEnums.Country),
                raw => raw & 0x7F, (shown, raw) => (raw & 0x80) | (shown & 0x7F));
            Number(general, ref y, AddressKey.JERSEY, "Rückennummer", Settings.PlayerRecordJerseyOffset, 1);
            Choice(general, ref y, AddressKey.SKIN, "Hautfarbe", Settings.PlayerRecordSkinColorOffset, typeof(PlayerEnums.SkinColor));
            Choice(general, ref y, AddressKey.HAIR, "Haarfarbe", Settings.PlayerRecordSkinColorOffset + 1, typeof(PlayerEnums.HairColor));

            var skills = AddPage("Fähigkeiten");
            // Skills and weaknesses use the same enum side by side, each 2 bytes, with the
            // weaknesses directly after the skills.
            Flags(skills, 0, AddressKey.SKILLS, "Fähigkeiten", Settings.PlayerRecordSkillsOffset, 2, typeof(PlayerEnums.Skills));
            Flags(skills, 1, AddressKey.NEG_SKILLS, "Schwächen", Settings.PlayerRecordSkillsOffset + 2, 2, typeof(PlayerEnums.Skills));

            var traits = AddPage("Eigenschaften");
            Flags(traits, 0, AddressKey.PERSONALITY, "Eigenschaften", Settings.PlayerRecordPersonalityOffset, 2, typeof(PlayerEnums.Personality));
            Flags(traits, 1, AddressKey.CHARACTER, "Charakter", Settings.PlayerRecordCharacterOffset, 1, typeof(PlayerEnums.Character));
            // A second list in column 1; Flags places it under the character list already in that
            // column.
            Flags(traits, 1, AddressKey.HEALTH, "Gesundheit", Settings.PlayerRecordHealthOffset, 1, typeof(PlayerEnums.Health));

            var mood = AddPage("Stimmung");
            Flags(mood, 0, AddressKey.UNHAPPY, "Unzufrieden", Settings.PlayerRecordUnhappyOffset, 2, typeof(PlayerEnums.Unhappy));
            Flags(mood, 1, AddressKey.HAPPY, "Zufrieden", Settings.PlayerRecordUnhappyOffset + 2, 1, typeof(PlayerEnums.Happy));

            var fitness = AddPage("Verfassung");
            // Each page restarts its rows at the top.
            y = 6;
            Number(fitness, ref y, AddressKey.FORM, "Form", Settings.PlayerRecordFormOffset, 1);
            Number(fitness, ref y, AddressKey.CONDITION, "Kondition", Settings.PlayerRecordConditionOffset, 1);
            Number(fitness, ref y, AddressKey.FRESHNESS, "Frische", Settings.PlayerRecordFreshnessOffset, 1);
            Choice(fitness, ref y, AddressKey.INJURY, "Verletzung", Settings.PlayerRecordInjuryOffset, typeof(PlayerEnums.Injury));
            // The injured days are no record field: ShowPlayer and Save convert them to and from
            // the stored end date through the calendar, so the box gets a ushort cap and no Field.
            injuredDaysInput = AddNumber(fitness, "Verletzt (Tage)", y, UshortMaxNumber_TextChanged);
            // AddNumber doesn't advance y, so this row is stepped over here.
            y += 24;
            // The vulnerability holds the counter value at which it ends, shown as the ticks left.
            Number(fitness, ref y, AddressKey.VULNERABLE, "Verletzungsanfällig", Settings.PlayerRecordVulnerableOffset, 2,
                raw => calendar == null ? raw : calendar.VulnerableTicksFromEndValue((ushort)raw),
                (shown, raw) => calendar == null ? shown : calendar.VulnerableEndValueForTicks((byte)shown), ByteMax255_TextChanged);
            Number(fitness, ref y, AddressKey.BANNED_MATCHES, "Gesperrt (Spiele)", Settings.PlayerRecordBannedOffset, 1);
            // Bits 0-3 of the byte after the ban mark doping; setting it ORs in 0x0C unless one is
            // set already, as the save-game editor does.
            var doped = new CheckBox { Text = "Gedopt", Location = new Point(6, y), AutoSize = true };
            fitness.Controls.Add(doped);
            // Example: raw 0x30 ticked stores 0x3C, raw 0x35 ticked stays 0x35, and raw 0x3C
            // unticked stores 0x30.
            fields.Add(new Field
            {
                Key = AddressKey.DOPED, Offset = Settings.PlayerRecordBannedOffset + 1, Size = 1, Input = doped,
                Show = raw => (raw & 0x0F) != 0 ? 1 : 0,
                Store = (shown, raw) => shown == 0 ? raw & ~0x0FL : (raw & 0x0F) != 0 ? raw : raw | 0x0C,
            });
            // The check box row is stepped over by hand, as it isn't built by Number.
            y += 24;
            Number(fitness, ref y, AddressKey.YELLOW_CARDS, "Gelbe Karten", Settings.PlayerRecordBannedOffset + 2, 1);
            Number(fitness, ref y, AddressKey.LEAGUE_BAN, "Ligasperre", Settings.PlayerRecordLeagueBanOffset, 1);

            var contract = AddPage("Vertrag");
            y = 6;
            Number(contract, ref y, AddressKey.SALARY, "Gehalt", Settings.PlayerRecordSalaryOffset, 2);
            Number(contract, ref y, AddressKey.SHOWUP, "Auflaufprämie", Settings.PlayerRecordSalaryOffset + 2, 2);
            Number(contract, ref y, AddressKey.GOALS_BONUS, "Torprämie", Settings.PlayerRecordGoalsBonusOffset, 2);
            Number(contract, ref y, AddressKey.TRANSFER_FEE, "Ablöse", Settings.PlayerRecordTransferFeeOffset, 2);
            // The only 4-byte field, so Number gives it the int cap instead of the ushort one.
            Number(contract, ref y, AddressKey.BUY_PRICE, "Kaufpreis", Settings.PlayerRecordBuyPriceOffset, 4);
            // The record keeps the contract's end year and the joining year.
            Number(contract, ref y, AddressKey.CONTRACT_DURATION, "Vertrag (Jahre)", Settings.PlayerRecordContractEndYearOffset, 2,
                raw => Math.Max(0, raw - year), (shown, raw) => year + shown, ByteMax255_TextChanged);
            // With year 2000, an end year of 2003 shows 3, a past end year shows 0 through
            // Math.Max, and 3 saves as 2003; here a joining year of 1997 shows 3 and saves back as
            // 1997.
            Number(contract, ref y, AddressKey.YEARS_IN_CLUB, "Jahre im Verein", Settings.PlayerRecordContractEndYearOffset + 2, 2,
                raw => year - raw, (shown, raw) => year - shown, ByteMax255_TextChanged);
            Choice(contract, ref y, AddressKey.HOME_COUNTRY, "Stammverein (Land)", Settings.PlayerRecordHomeCountryOffset, typeof(PlayerEnums.Country));
            Number(contract, ref y, AddressKey.HOME_CLUB, "Stammverein (Nr.)", Settings.PlayerRecordHomeClubOffset, 2);

            var career = AddPage("Karriere");
            // Both career lists are single bytes, one per column.
            Flags(career, 0, AddressKey.CONTRACT_DETAILS, "Vertragsdetails", Settings.PlayerRecordContractDetailsOffset, 1, typeof(PlayerEnums.Contract));
            Flags(career, 1, AddressKey.CAREER, "Karriere", Settings.PlayerRecordCareerOffset, 1, typeof(PlayerEnums.Career));

            var statistics = AddPage("Statistik");
            y = 6;
            // Every statistic is one byte, so each box is capped at 255.
            Number(statistics, ref y, AddressKey.RED_CARDS, "Rote Karten", Settings.PlayerRecordRedCardsOffset, 1);
            Number(statistics, ref y, AddressKey.YELLOW_RED_CARDS, "Gelb-Rote Karten", Settings.PlayerRecordYellowRedCardsOffset, 1);
            Number(statistics, ref y, AddressKey.GOALS, "Tore", Settings.PlayerRecordGoalsOffset, 1);
            Number(statistics, ref y, AddressKey.OWN_GOALS, "Eigentore", Settings.PlayerRecordOwnGoalsOffset, 1);
            Number(statistics, ref y, AddressKey.ASSISTS, "Vorlagen", Settings.PlayerRecordAssistsOffset, 1);
            Number(statistics, ref y, AddressKey.JOKER_GOALS, "Joker-Tore", Settings.PlayerRecordJokerGoalsOffset, 1);
            Number(statistics, ref y, AddressKey.APPEARANCES, "Einsätze", Settings.PlayerRecordAppearancesOffset, 1);
            Number(statistics, ref y, AddressKey.SUBBED_IN, "Eingewechselt", Settings.PlayerRecordSubbedInOffset, 1);
            Number(statistics, ref y, AddressKey.SUBBED_OUT, "Ausgewechselt", Settings.PlayerRecordSubbedOutOffset, 1);
            Number(statistics, ref y, AddressKey.UPGRADE_GOALS, "Tore für Aufwertung", Settings.PlayerRecordUpgradeGoalsOffset, 1);
            Number(statistics, ref y, AddressKey.CAPS, "Länderspiele", Settings.PlayerRecordCapsOffset, 1);

            // Transfers
            TabPage transfer = transferPage = AddPage("Wechsel");
            // These buttons act on the shown player at once, without Save.
            var listBox = new GroupBox { Text = "Transferliste", Location = new Point(6, 6), Size = new Size(302, 52) };
            var listAddButton = new Button { Text = "Daraufsetzen", Location = new Point(10, 20), Size = new Size(136, 23), UseVisualStyleBackColor = true };
            var listRemoveButton = new Button { Text = "Herunternehmen", Location = new Point(156, 20), Size = new Size(136, 23), UseVisualStyleBackColor = true };
            listAddButton.Click += (s, e) => SetTransferListed(true);
            listRemoveButton.Click += (s, e) => SetTransferListed(false);
            listBox.Controls.AddRange(new Control[] { listAddButton, listRemoveButton });

            var moveBox = new GroupBox { Text = "Wechsel zum nächsten Transfertermin", Location = new Point(6, 64), Size = new Size(302, 200) };
            var transferCountryInput = AddCombo(moveBox, "Land", 20);
            transferClubInput = AddCombo(moveBox, "Verein", 47);
            // No Picked handler is attached here, so picking a target only fills
            // transferClubInput; ShowList loads the same club list into it.
            transferSelection = new ClubSelection(transferCountryInput, transferClubInput);
            transferKindInput = AddCombo(moveBox, "Art", 74);
            // The item order must match the kinds array in RequestTransfer, which maps by index.
            transferKindInput.Items.AddRange(new object[] { "Wechsel", "Leihe", "Leihe mit Kaufoption" });
            transferKindInput.SelectedIndex = 0;
            // RequestTransfer parses fee and buy price as uint; an empty box gives 0.
            transferFeeInput = AddNumber(moveBox, "Ablöse", 101, IntMaxNumber_TextChanged);
            transferBuyPriceInput = AddNumber(moveBox, "Kaufpreis", 125, IntMaxNumber_TextChanged);
            transferImmediateInput = new CheckBox { Text = "sofort", Location = new Point(215, 126), AutoSize = true };
            var transferButton = new Button { Text = "Wechsel anfordern", Location = new Point(125, 150), Size = new Size(167, 23), UseVisualStyleBackColor = true };
            transferButton.Click += (s, e) => RequestTransfer();
            moveBox.Controls.AddRange(new Control[] { transferImmediateInput, transferButton });
            transferStatus = new Label { Name = "TransferStatus", Location = new Point(6, 270), Size = new Size(302, 70) };
            transfer.Controls.AddRange(new Control[] { listBox, moveBox, transferStatus });

            saveButton = new Button { Name = "SaveBtn", Text = "Speichern", Location = new Point(500, 391), Size = new Size(114, 23), UseVisualStyleBackColor = true };
            saveButton.Click += (s, e) => Save();
            reloadButton = new Button { Name = "ReloadBtn", Text = "Werte neuladen", Location = new Point(20, 391), Size = new Size(114, 23), UseVisualStyleBackColor = true };
            // Reloads the list and reselects the shown player, whose reselection reloads the
            // editor through the selection event.
            reloadButton.Click += (s, e) => ShowList(SelectedId);
            status = new Label { Name = "Status", Location = new Point(140, 395), Size = new Size(354, 18) };

            Controls.AddRange(new Control[] { countryInput, clubInput, playerList, tabControl, saveButton, reloadButton, status });
            // The editor starts empty and disabled until a player is selected.
            ShowPlayer(null);
        }

        #region Building

        /// <summary>One edited field of the player record: raw value as read, and how it is shown.</summary>
        private sealed class Field
        {
            /// <summary>
            /// Lets code find a field by meaning, as MoveYouth does for the age.
            /// </summary>
            internal AddressKey Key;
            /// <summary>
            /// Offset counts from the record start; Size bytes are read and written low byte first.
            /// </summary>
            internal uint Offset;
            internal int Size;
            internal Control Input;
            /// <summary>
            /// Maps the raw value to what the input shows; the default is the value itself.
            /// </summary>
            internal Func<long, long> Show = raw => raw;
            /// <summary>The raw value to store for a shown value, given the raw value as read.</summary>
            internal Func<long, long, long> Store = (shown, raw) => shown;
            /// <summary>
            /// The record's value at the last load; Store gets it to keep bits the shown value
            /// leaves out.
            /// </summary>
            internal long Raw;
            /// <summary>The value the input showed after loading, which a cap may have changed.</summary>
            internal long Loaded;
        }

        /// <summary>An enum value or flag bit as a list entry.</summary>
        private sealed class Item
        {
            /// <summary>
            /// The enum value or single bit this entry stands for; combos and lists show Text
            /// through ToString.
            /// </summary>
            internal long Value;
            internal string Text;
            public override string ToString() => Text;
        }

        private TabPage AddPage(string text)
        {
            var page = new TabPage { Text = text, UseVisualStyleBackColor = true, Padding = new Padding(3) };
            tabControl.TabPages.Add(page);
            return page;
        }

        /// <summary>
        /// One row of label and right-aligned box; the passed handler caps the text and the caller
        /// advances y.
        /// </summary>
        private TextBox AddNumber(Control box, string label, int y, EventHandler limit)
        {
            box.Controls.Add(new Label { Text = label, Location = new Point(6, y + 3), AutoSize = true });
            var input = new TextBox { Location = new Point(125, y), Size = new Size(80, 20), TextAlign = HorizontalAlignment.Right };
            input.KeyPress += NumericOnly_KeyPress;
            input.TextChanged += limit;
            box.Controls.Add(input);
            return input;
        }

        private static ComboBox AddCombo(Control box, string label, int y)
        {
            box.Controls.Add(new Label { Text = label, Location = new Point(6, y + 3), AutoSize = true });
            // DropDownList, so only listed items can be chosen and no free text reaches Shown.
            var input = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(125, y), Size = new Size(170, 21) };
            box.Controls.Add(input);
            return input;
        }

        private void Number(Control page, ref int y, AddressKey key, string label, uint offset, int size,
            Func<long, long> show = null, Func<long, long, long> store = null, EventHandler limit = null)
        {
            // The cap fits the stored width, so typed text always converts back.
            var input = AddNumber(page, label, y, limit ?? (size == 1 ? (EventHandler)ByteMax255_TextChanged
                : size == 2 ? UshortMaxNumber_TextChanged : IntMaxNumber_TextChanged));
            // Without show or store, the value passes through unchanged in both directions.
            fields.Add(new Field { Key = key, Offset = offset, Size = size, Input = input, Show = show ?? (raw => raw), Store = store ?? ((shown, raw) => shown) });
            y += 24;
        }

        private void Choice(Control page, ref int y, AddressKey key, string label, uint offset, Type enumType,
            Func<long, long> show = null, Func<long, long, long> store = null)
        {
            // Choice fields are always one byte, whatever range the enum has.
            var input = AddCombo(page, label, y);
            input.Size = new Size(180, 21);
            // Vacant, the 0xFF of a club record without a country, is no country to choose.
            foreach (object value in Enum.GetValues(enumType))
                if (!PlayerEnums.Country.Vacant.Equals(value))
                    input.Items.Add(new Item { Value = Convert.ToInt64(value), Text = PlayerEnums.GetDescription((Enum)value) });
            fields.Add(new Field { Key = key, Offset = offset, Size = 1, Input = input, Show = show ?? (raw => raw), Store = store ?? ((shown, raw) => shown) });
            y += 24;
        }

        /// <summary>
        /// A list of the enum's single bits. Bits that several members share show all their names,
        /// e.g. the goalkeeper's and the field player's skill of the same bit.
        /// </summary>
        private void Flags(Control page, int column, AddressKey key, string label, uint offset, int size, Type enumType)
        {
            // The new list goes under the lowest list already in this column, 6 pixels below it,
            // or at 6 on an empty column; for example, a list ending at 200 puts the next label at
            // 206.
            int y = page.Controls.OfType<CheckedListBox>().Where(l => l.Left == 6 + column * 154).Select(l => l.Bottom + 6).DefaultIfEmpty(6).Max();
            page.Controls.Add(new Label { Text = label, Location = new Point(6 + column * 154, y), AutoSize = true });
            var input = new CheckedListBox { CheckOnClick = true, Location = new Point(6 + column * 154, y + 16), IntegralHeight = false };
            // Names are grouped by value and only nonzero powers of two are kept: 8 & 7 is 0, so 8
            // stays, but 12 & 11 is 8, so 12 is dropped.
            foreach (var bit in Enum.GetNames(enumType).GroupBy(name => Convert.ToInt64(Enum.Parse(enumType, name)))
                .Where(g => g.Key != 0 && (g.Key & (g.Key - 1)) == 0).OrderBy(g => g.Key))
                input.Items.Add(new Item { Value = bit.Key, Text = string.Join(" / ", bit.ToArray()) });
            // 16 pixels per item plus 6, but never below 300 from the page top; for example, 10
            // items at y 6 take min(294, 166) = 166.
            input.Size = new Size(148, Math.Min(300 - y, input.Items.Count * 16 + 6));
            page.Controls.Add(input);
            // Flag fields keep the default Show and Store; Shown merges the ticks into the loaded
            // bits.
            fields.Add(new Field { Key = key, Offset = offset, Size = size, Input = input });
        }

        #endregion

        /// <summary>
        /// Resolved again on every use; ShowPlayer, Save and NextOpponent return or disable when it
        /// is null.
        /// </summary>
        private FixedAddresses Fixed => FixedAddresses.For(Memory);

        #region Lists

        /// <summary>Shows the own club's squad (OWN), its youth (TRAINEE) or the next opponent's squad (OPPONENT).</summary>
        internal void RefreshPlayerListView(AddressType type)
        {
            ClubSquads.Entry entry = null;
            if (IsGameRunning(true))
            {
                List<ClubSquads.Entry> clubs = ClubSquads.Clubs(Memory, Fixed);
                Club own = null;
                if (type != AddressType.OPPONENT)
                {
                    // The own club is the first entity of a ClubController for OWN, matched to the
                    // squad list by country and id.
                    clubController = new ClubController(Memory, processController.IsGog, AddressType.OWN, false);
                    own = clubController.EntityList.FirstOrDefault();
                }
                entry = type == AddressType.OPPONENT ? NextOpponent(clubs)
                    : own == null ? null : clubs.FirstOrDefault(c => c.Is(own.Country, own.Id));
            }
            ShowClub(entry, type);
            // Set after ShowClub, because ShowList clears the status at its start.
            if (entry == null)
                status.Text = type == AddressType.OPPONENT ? "Kein nächster Gegner geladen." : "Kein Verein geladen.";
        }

        /// <summary>
        /// The next opponent: the first club in the game's club cache whose working copy is not
        /// managed by a human.
        /// </summary>
        private ClubSquads.Entry NextOpponent(List<ClubSquads.Entry> clubs)
        {
            FixedAddresses fixedAddresses = Fixed;
            if (fixedAddresses == null)
                return null;
            uint table = fixedAddresses.Runtime(Memory, Settings.ClubCacheTableOffset);
            // Slots are scanned in cache order; the first one that matches wins.
            for (int i = 0; i < Settings.ClubCacheSlots; i++)
            {
                byte[] slot = Memory.ReadBytesAtAddress(table + (uint)i * Settings.ClubCacheStride, (int)Settings.ClubCacheStride);
                // A failed read or a zero first byte skips the slot.
                if (slot == null || slot[0] == 0)
                    continue;
                uint copy = BitConverter.ToUInt32(slot, (int)Settings.ClubCachePointerOffset);
                // Without a working copy pointer, human stays null and the slot can't be chosen.
                byte[] human = copy == 0 ? null : Memory.ReadBytesAtAddress(copy + Settings.ClubHumanOffset, 1);
                // Slot bytes 1 and 2 give the club's country and id.
                ClubSquads.Entry entry = clubs.FirstOrDefault(c => c.Is((PlayerEnums.Country)slot[1], slot[2]));
                if (human != null && human[0] == 0 && entry != null)
                    return entry;
            }
            return null;
        }

        /// <summary>Shows a club's squad, or its youth for TRAINEE. Without a club the list stays empty.</summary>
        internal void ShowClub(ClubSquads.Entry club, AddressType type)
        {
            // ShowList(null) drops the selection, so the editor clears for the new club.
            this.type = type;
            this.club = club;
            ShowList(null);
        }

        private void ClubPicked(ClubSquads.Entry entry)
        {
            // ShowList fills the combos itself; only the user's pick counts.
            if (showing)
                return;
            ChosenClub = entry;
            // A pick in the youth list shows that club's youth; every other list shows its squad.
            AddressType pickedType = type == AddressType.TRAINEE ? AddressType.TRAINEE : AddressType.CLUB;
            ShowClub(entry, pickedType);
            if (ClubChosen != null)
                ClubChosen(entry, pickedType);
        }

        /// <summary>
        /// Each row's Tag is the NationalSquads.Member it was built from; null unless exactly one
        /// row is selected.
        /// </summary>
        private ushort? SelectedId =>
            playerList.SelectedItems.Count == 1 ? (ushort?)((NationalSquads.Member)playerList.SelectedItems[0].Tag).Id : null;

        /// <summary>Reads the list again and selects the given player if he is still in it.</summary>
        private void ShowList(ushort? select)
        {
            status.Text = "";
            FixedAddresses fixedAddresses = IsGameRunning(true) ? Fixed : null;
            List<ClubSquads.Entry> clubs = ClubSquads.Clubs(Memory, fixedAddresses);
            // Guards the combo refill below from being taken as a user pick; the finally block
            // resets it even when a setter throws.
            showing = true;
            try
            {
                clubSelection.Clubs = clubs;
                transferSelection.Clubs = clubs;
                // Reselects the current club in the top combos, or clears them when there is none.
                clubSelection.Show(club == null ? null : clubSelection.Find(club.Country, club.Id));
            }
            finally
            {
                showing = false;
            }

            int squadCount = 0;
            // Without a club or fixed addresses the list is empty; SquadIds also reports how many
            // leading ids are contract players.
            List<ushort> squad = club == null || fixedAddresses == null ? new List<ushort>()
                : type == AddressType.TRAINEE ? ClubSquads.YouthIds(Memory, fixedAddresses, club)
                : ClubSquads.SquadIds(Memory, fixedAddresses, club, out squadCount);
            // The youth has no amateurs, so every id counts as a contract player.
            if (type == AddressType.TRAINEE)
                squadCount = squad.Count;

            playerList.BeginUpdate();
            playerList.Items.Clear();
            foreach (NationalSquads.Member member in NationalSquads.Members(Memory, fixedAddresses, squad))
            {
                var item = new ListViewItem(member.Name) { Tag = member };
                item.SubItems.Add(PlayerEnums.GetDescription(member.Position));
                item.SubItems.Add(member.Level.ToString());
                item.SubItems.Add(member.Age.HasValue ? member.Age.ToString() : "");
                // Amateurs follow the contract players.
                if (squad.IndexOf(member.Id) >= squadCount)
                    item.BackColor = AmateurBackColor;
                playerList.Items.Add(item);
                // Compares with the nullable select and is false when select is null; a match
                // loads the player through the selection event.
                if (member.Id == select)
                    item.Selected = true;
            }
            playerList.EndUpdate();
            // When the asked-for player is gone or none was asked for, the editor clears.
            if (SelectedId == null)
                ShowPlayer(null);
            // Every list refresh also reports a pending or finished transfer.
            ShowTransferOutcome();
        }

        #endregion

        #region Editor

        private void ShowPlayer(ushort? id)
        {
            // Stays null until the load finishes, so a failed load leaves Save nothing to write.
            shownId = null;
            FixedAddresses fixedAddresses = id.HasValue && IsGameRunning(true) ? Fixed : null;
            var records = new PlayerRecordResolver(Memory);
            // The whole record is read as one block of PlayerRecordStride bytes, and every field
            // offset indexes into it.
            byte[] record = fixedAddresses == null || !records.IsAvailable ? null
                : Memory.ReadBytesAtAddress(records.GetFieldAddress(id.Value, 0), (int)Settings.PlayerRecordStride);
            byte[] yearBytes = record == null ? null : Memory.ReadBytesAtAddress(fixedAddresses.Runtime(Memory, Settings.AgeReferenceYearOffset), 2);
            // The year is needed as well, since the age and contract conversions depend on it.
            tabControl.Enabled = saveButton.Enabled = record != null && yearBytes != null;
            if (!tabControl.Enabled)
            {
                // The transfer inputs keep their choices from player to player.
                ClearAllFields(tabControl, new Control[] { transferPage });
                idValue.Text = "";
                return;
            }

            // Read on every load, so each conversion uses the game's current year.
            year = BitConverter.ToInt16(yearBytes, 0);
            calendar = GameCalendar.Read(Memory);
            var pool = new NamePoolResolver(Memory);
            // A missing pool index or name shows as an empty text.
            shownFirstname = firstnameInput.Text = PoolName(pool, pool.ReadFirstnameIndex(id.Value));
            shownLastname = lastnameInput.Text = PoolName(pool, pool.ReadLastnameIndex(id.Value));
            idValue.Text = id.Value.ToString();
            foreach (Field field in fields)
            {
                field.Raw = 0;
                // Assembled low byte first: bytes 0xD0 0x07 at Offset and Offset+1 give Raw
                // 0x07D0, which is 2000.
                for (int i = field.Size - 1; i >= 0; i--)
                    field.Raw = (field.Raw << 8) | record[field.Offset + i];
                SetShown(field, field.Show(field.Raw));
                // Read back through Shown, so Loaded equals what Save sees for an untouched input,
                // even after a cap changed the text.
                field.Loaded = Shown(field);
            }
            // The injury ends on a stored year and day of the year; without a calendar it can't
            // be shown or set.
            shownInjuredDays = calendar == null ? (ushort)0 : calendar.InjuredDaysFromEndDate(
                BitConverter.ToInt16(record, (int)Settings.PlayerRecordInjuryEndYearOffset),
                BitConverter.ToInt16(record, (int)Settings.PlayerRecordInjuryEndYearOffset + 2));
            injuredDaysInput.Text = shownInjuredDays.ToString();
            injuredDaysInput.Enabled = calendar != null;
            // Set last, so only a fully loaded player can be saved.
            shownId = id;
        }

        private static string PoolName(NamePoolResolver pool, ushort? index)
        {
            // Without an index, or when ReadName gives null, the name is empty.
            return index.HasValue ? pool.ReadName(index.Value, Latin1) ?? "" : "";
        }

        private static void SetShown(Field field, long shown)
        {
            if (field.Input is TextBox)
                field.Input.Text = shown.ToString();
            else if (field.Input is CheckBox)
                ((CheckBox)field.Input).Checked = shown != 0;
            else if (field.Input is ComboBox)
            {
                var combo = (ComboBox)field.Input;
                // A value the enum doesn't name is added as a number, so it shows and stays.
                object item = combo.Items.Cast<Item>().FirstOrDefault(i => i.Value == shown);
                if (item == null)
                    combo.Items.Add(item = new Item { Value = shown, Text = shown.ToString() });
                combo.SelectedItem = item;
            }
            else
            {
                var list = (CheckedListBox)field.Input;
                // Ticks each listed bit that is set in shown; unlisted bits are left to Shown to
                // keep.
                for (int i = 0; i < list.Items.Count; i++)
                    list.SetItemChecked(i, (shown & ((Item)list.Items[i]).Value) != 0);
            }
        }

        /// <summary>The shown value of an input; bits the list doesn't offer are kept as read.</summary>
        private static long Shown(Field field)
        {
            // The fallback for an input without a value: unparsable text or no combo selection
            // returns the loaded value.
            long shown = field.Show(field.Raw);
            if (field.Input is TextBox)
                return long.TryParse(field.Input.Text, out long number) ? number : shown;
            if (field.Input is CheckBox)
                return ((CheckBox)field.Input).Checked ? 1 : 0;
            if (field.Input is ComboBox)
                return ((ComboBox)field.Input).SelectedItem is Item item ? item.Value : shown;
            var list = (CheckedListBox)field.Input;
            // Clears every listed bit and then sets the ticked ones: loaded 0x0105 with bits 0x01
            // and 0x04 listed and only 0x04 ticked gives 0x0104.
            foreach (Item item in list.Items)
                shown &= ~item.Value;
            foreach (Item item in list.CheckedItems)
                shown |= item.Value;
            return shown;
        }

        /// <summary>
        /// Writes the changed fields to the player's record and, while the game holds one, to his
        /// cache copy; names go through the name pool, and a youth player whose age puts him in
        /// another age group moves there.
        /// </summary>
        private void Save()
        {
            if (!shownId.HasValue || !IsGameRunning(false))
                return;
            ushort id = shownId.Value;
            FixedAddresses fixedAddresses = Fixed;
            var records = new PlayerRecordResolver(Memory);
            if (fixedAddresses == null || !records.IsAvailable)
                return;
            // The address of the player's cache copy, or null without one; Write mirrors every
            // write into it.
            uint? copy = ClubSquads.PlayerWorkingCopy(Memory, fixedAddresses, id);
            var messages = new List<string>();

            var pool = new NamePoolResolver(Memory);
            // The || stops early, so the last name isn't tried once the first name fails.
            if (!Rename(pool, id, firstnameInput.Text, shownFirstname, true) || !Rename(pool, id, lastnameInput.Text, shownLastname, false))
                messages.Add("Der Name ließ sich nicht in den Namensbestand eintragen.");

            foreach (Field field in fields)
            {
                // Only inputs the user changed are written, so a value shown capped stays as read.
                long shown = Shown(field);
                // Store gets the raw value as read, so conversions such as the nationality keep
                // bit 7.
                long raw = field.Store(shown, field.Raw);
                // Skipped when the input equals its loaded value or the raw value wouldn't change;
                // an age left at 25 is never rewritten.
                if (shown == field.Loaded || raw == field.Raw)
                    continue;
                // The first Size bytes of the long, its low bytes on a little-endian machine: 2003
                // with Size 2 writes 0xD3 0x07.
                byte[] bytes = BitConverter.GetBytes(raw).Take(field.Size).ToArray();
                Write(records, id, copy, field.Offset, bytes);
            }

            // Compared with the loaded day count rather than the stored date, so an untouched box
            // writes nothing.
            if (calendar != null && ushort.TryParse(injuredDaysInput.Text, out ushort days) && days != shownInjuredDays)
            {
                if (days == 0)
                {
                    // Start and end cleared, the cleared flag reset.
                    Write(records, id, copy, Settings.PlayerRecordInjuryStartOffset, new byte[6]);
                    Write(records, id, copy, Settings.PlayerRecordInjuryClearedFlagOffset, new byte[1]);
                }
                else
                {
                    // Null when the calendar can't reach that many days ahead.
                    Tuple<short, short> end = calendar.EndDateForInjuredDays(days);
                    if (end == null)
                        messages.Add("So viele Verletzungstage reicht der Kalender des Spiels nicht.");
                    else
                    {
                        // A running injury keeps its start.
                        byte[] start = Memory.ReadBytesAtAddress(records.GetFieldAddress(id, Settings.PlayerRecordInjuryStartOffset), 2);
                        // Only a zero start gets the game's global counter; a failed read leaves
                        // the start as it is.
                        if (start != null && BitConverter.ToUInt16(start, 0) == 0)
                            Write(records, id, copy, Settings.PlayerRecordInjuryStartOffset, BitConverter.GetBytes(calendar.GlobalCounter));
                        // End year and day go as two shorts in one block, in the layout ShowPlayer
                        // reads back.
                        Write(records, id, copy, Settings.PlayerRecordInjuryEndYearOffset,
                            BitConverter.GetBytes(end.Item1).Concat(BitConverter.GetBytes(end.Item2)).ToArray());
                    }
                }
            }

            // Runs after the field writes, so the record already holds the new birth year when the
            // group changes.
            if (type == AddressType.TRAINEE && club != null)
                messages.Add(MoveYouth(fixedAddresses, id));

            // Reloads list and player from memory; the status is set afterwards because ShowList
            // clears it.
            ShowList(id);
            // Empty texts from MoveYouth are dropped; when nothing is left, "Gespeichert." shows.
            status.Text = messages.Count == 0 ? "Gespeichert." : string.Join(" ", messages.Where(m => m.Length > 0).DefaultIfEmpty("Gespeichert.").ToArray());
        }

        private void Write(PlayerRecordResolver records, ushort id, uint? copy, uint offset, byte[] bytes)
        {
            Memory.WriteBytesAtAddress(records.GetFieldAddress(id, offset), bytes);
            // The record is always written, the copy only from CacheCopyRecordOffset on: record
            // offset 0x10 goes to copy + 0x0C, and offsets 0 to 3 have no place in the copy.
            if (copy.HasValue && offset >= CacheCopyRecordOffset)
                Memory.WriteBytesAtAddress(copy.Value + offset - CacheCopyRecordOffset, bytes);
        }

        /// <summary>
        /// Points the name at the pool entry that holds the new text, adding one if none does.
        /// False when the pool takes no new entry.
        /// </summary>
        private static bool Rename(NamePoolResolver pool, ushort id, string text, string shown, bool firstname)
        {
            string name = NamePoolResolver.NormalizeLikeGame(text);
            // An empty name, or one equal to the loaded name after normalizing, leaves the pointer
            // as it is.
            if (name == shown || name.Length == 0)
                return true;
            // An existing entry with the same text is reused before a new one is appended.
            ushort? index = pool.FindIndexOf(name, Latin1) ?? pool.AppendName(name, Latin1);
            if (!index.HasValue)
                return false;
            if (firstname)
                pool.RepointFirstname(id, index.Value);
            else
                pool.RepointLastname(id, index.Value);
            return true;
        }

        /// <summary>Puts a youth player in the age group his (new) age gives; the text says what happened.</summary>
        private string MoveYouth(FixedAddresses fixedAddresses, ushort id)
        {
            // The age field is built in the constructor, so First always finds it.
            Field age = fields.First(f => f.Key == AddressKey.AGE);
            int newAge = (int)Shown(age);
            ClubSquads.YouthMove move = ClubSquads.MoveYouthToAgeGroup(Memory, fixedAddresses, club, id, newAge,
                newAge != age.Show(age.Raw), out int from, out int to);
            switch (move)
            {
                case ClubSquads.YouthMove.Moved:
                    return "Gespeichert, von der " + ClubSquads.YouthGroupNames[from] + " in die " + ClubSquads.YouthGroupNames[to] + " gesetzt.";
                case ClubSquads.YouthMove.GroupFull:
                    return "Gespeichert; die " + ClubSquads.YouthGroupNames[to] + " ist voll, er bleibt in der " + ClubSquads.YouthGroupNames[from] + ".";
                // Any other result gives "", which Save drops from the status.
                default:
                    return "";
            }
        }

        #endregion

        #region Transfers

        /// <summary>The shown player as the transfer list and the transfer need him.</summary>
        private Player ShownPlayer()
        {
            if (!shownId.HasValue || club == null)
                return null;
            // The id is passed as hexadecimal text; the club country and id come from the shown
            // list, not from the record.
            Player player = playerController.GetEntity(shownId.Value.ToString("X"), type);
            player.ClubCountry = club.Country;
            player.ClubId = club.Id;
            return player;
        }

        private void SetTransferListed(bool listed)
        {
            Player player = ShownPlayer();
            if (player == null || !IsGameRunning(false))
                return;
            // Removal goes by the player's NameRecordId rather than the shown id.
            bool done = listed ? TransferList.Add(Memory, Fixed, player) : TransferList.Remove(Memory, Fixed, player.NameRecordId);
            transferStatus.Text = listed
                ? (done ? "Auf die Transferliste gesetzt." : "Nicht gesetzt: Er steht schon darauf, oder die Liste ist voll.")
                : (done ? "Von der Transferliste genommen." : "Er steht nicht auf der Transferliste.");
        }

        private void RequestTransfer()
        {
            Player player = ShownPlayer();
            ClubSquads.Entry target = transferClubInput.SelectedItem as ClubSquads.Entry;
            if (player == null || target == null || !IsGameRunning(false))
            {
                transferStatus.Text = "Spieler eines Vereins und neuen Verein wählen.";
                return;
            }
            // Unparsable or empty text leaves 0.
            uint.TryParse(transferFeeInput.Text, out uint fee);
            uint.TryParse(transferBuyPriceInput.Text, out uint buyPrice);
            var kinds = new[] { TransferInjector.Kind.Transfer, TransferInjector.Kind.Loan, TransferInjector.Kind.LoanWithBuyOption };
            TransferInjector.RequestResult result = new TransferInjector(Memory).Request(player, target.Country, target.Id,
                kinds[Math.Max(0, transferKindInput.SelectedIndex)], fee, buyPrice, transferImmediateInput.Checked);
            switch (result)
            {
                case TransferInjector.RequestResult.Requested:
                    transferStatus.Text = TransferRequested;
                    break;
                case TransferInjector.RequestResult.NoClub:
                    transferStatus.Text = "Der Spieler hat keinen Verein.";
                    break;
                case TransferInjector.RequestResult.SameClub:
                    transferStatus.Text = "Der Spieler spielt schon dort.";
                    break;
                case TransferInjector.RequestResult.HookFailed:
                    transferStatus.Text = "Der Wechsel ließ sich nicht im Spiel einrichten.";
                    break;
                // Any result not listed above reads as no transfer support for this game version.
                default:
                    transferStatus.Text = "Wechsel gibt es für diese Spielversion nicht.";
                    break;
            }
        }

        /// <summary>What the game wrote for the last transfer, once it has run.</summary>
        private void ShowTransferOutcome()
        {
            if (!IsGameRunning(true))
                return;
            var injector = new TransferInjector(Memory);
            // A pending request keeps the requested text; an outcome not listed leaves the label
            // as it was.
            if (injector.IsRequestPending())
            {
                transferStatus.Text = TransferRequested;
                return;
            }
            switch (injector.TakeOutcome())
            {
                case TransferInjector.Outcome.Done:
                    transferStatus.Text = "Der Wechsel ist ausgeführt.";
                    break;
                case TransferInjector.Outcome.NotInClub:
                    transferStatus.Text = "Nicht ausgeführt: Der Spieler war nicht mehr im Verein.";
                    break;
                case TransferInjector.Outcome.SquadFull:
                    transferStatus.Text = "Nicht ausgeführt: Der Kader des neuen Vereins ist voll.";
                    break;
            }
        }

        #endregion
    }
}
