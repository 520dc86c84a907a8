/*
 * Shows and edits one club's stadium in a running game. RefreshValues reads a Stadium for Club and
 * fills the name, city, place counts, flags and conditions for four tribunes, plus the scoreboard
 * and comfort options. Save copies that Stadium, applies the form's values and passes both old and
 * new to the game. The last read stadium is kept in `shown`, so Club must be set and RefreshValues
 * must run before Save can do anything. RefreshValues runs again after each successful save.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using A3_Trainer.Controller;
using A3_Trainer.Model;
using AnstossTrainer.Shared;

namespace A3_Trainer.View
{
    internal sealed class StadiumView : TrainerView
    {
        private readonly A3Game game;
        /// <summary>
        /// Stadium from the last successful read, or null when none was found; Save needs it and
        /// keeps through Clone whatever the form does not edit.
        /// </summary>
        private Stadium shown;

        private readonly TextBox stadiumName = new TextBox { MaxLength = 29 };
        private readonly TextBox city = new TextBox { MaxLength = 20 };
        private readonly Label capacity = new Label();
        /// <summary>
        /// Each array holds one control per tribune, indexes 0 to 3, matching the four rows built
        /// in BuildLayout.
        /// </summary>
        private readonly NumericUpDown[] vip = Places(), seats = Places(), standing = Places();
        private readonly CheckBox[] heaters = Checks(), roofs = Checks(), tracks = Checks();
        /// <summary>
        /// One condition drop-down per tribune; the selected index is the stored condition divided
        /// by 5.
        /// </summary>
        private readonly ComboBox[] conditions =
            Enumerable.Range(0, 4).Select(_ => DropDown(Tables.StadiumConditions)).ToArray();
        private readonly ComboBox scoreboard = DropDown(Tables.Scoreboards);
        /// <summary>
        /// Each comfort box carries its bit mask in Tag, which RefreshValues and Save cast to int
        /// to test, set or clear that bit in Stadium.Comfort.
        /// </summary>
        private readonly CheckBox undersoilHeating = new CheckBox { Text = "Rasenheizung", Tag = StadiumComfort.UndersoilHeating };
        private readonly CheckBox heatedSeats = new CheckBox { Text = "beheizbare Sitze", Tag = StadiumComfort.HeatedSeats };
        private readonly CheckBox retractablePitch = new CheckBox { Text = "ausfahrbares Spielfeld", Tag = StadiumComfort.RetractablePitch };
        private readonly CheckBox seatCushions = new CheckBox { Text = "Sitzkissen", Tag = StadiumComfort.SeatCushions };
        private readonly CheckBox luxuryBoxes = new CheckBox { Text = "Luxuskabinen", Tag = StadiumComfort.LuxuryBoxes };
        private readonly CheckBox floodlight = new CheckBox { Text = "Flutlicht", Tag = StadiumComfort.Floodlight };
        private readonly Button save = new Button { Text = "Speichern" };
        private readonly Button reload = new Button { Text = "Neu laden" };
        private readonly Label status = new Label();

        internal StadiumView(ProcessMemory memory, A3Game game)
            : base(memory)
        {
            this.game = game;
            this.Size = new Size(630, 423);
            this.Font = new Font("Microsoft Sans Serif", 8.25F);
            // The theme is applied after BuildLayout, once all controls exist on the view.
            this.BuildLayout();
            A3Theme.Apply(this);
        }

        protected override string GameDisplayName { get { return "Anstoss-3"; } }

        internal ClubKey Club { get; set; }

        /// <summary>
        /// Creates a new array on each access; its fixed order decides each box's grid position in
        /// BuildLayout.
        /// </summary>
        private CheckBox[] Comfort { get { return new[] { undersoilHeating, heatedSeats, retractablePitch, seatCushions, luxuryBoxes, floodlight }; } }

        private void BuildLayout()
        {
            GroupBox identity = new GroupBox { Text = "Stadion", Bounds = new Rectangle(8, 6, 598, 74) };
            identity.Controls.Add(new Label { Text = "Name", Bounds = new Rectangle(12, 23, 60, 18) });
            this.stadiumName.SetBounds(80, 20, 220, 21);
            identity.Controls.Add(new Label { Text = "Ort", Bounds = new Rectangle(12, 49, 60, 18) });
            this.city.SetBounds(80, 46, 220, 21);
            identity.Controls.Add(new Label { Text = "Kapazität gesamt", Bounds = new Rectangle(330, 23, 110, 18) });
            this.capacity.SetBounds(445, 23, 150, 18);
            identity.Controls.AddRange(new Control[] { this.stadiumName, this.city, this.capacity });
            this.Controls.Add(identity);

            GroupBox tribunes = new GroupBox { Text = "Tribünen", Bounds = new Rectangle(8, 84, 598, 142) };
            string[] header = { "VIP-Plätze", "Sitzplätze", "Stehplätze", "Wärmestr.", "Dach", "Laufbahn", "Zustand" };
            int[] column = { 105, 178, 251, 326, 391, 441, 499 };
            // Each header spans to the next column minus 2 pixels, so "VIP-Plätze" at 105 gets 178
            // - 105 - 2 = 71; the last header has no next column and gets 88.
            for (int at = 0; at < header.Length; at++)
                tribunes.Controls.Add(new Label { Text = header[at], Bounds = new Rectangle(column[at], 18,
                    at + 1 < column.Length ? column[at + 1] - column[at] - 2 : 88, 16) });
            for (int tribune = 0; tribune < 4; tribune++)
            {
                // Rows are 26 pixels apart from 36, so tribune 3 sits at y 114.
                int rowY = 36 + tribune * 26;
                tribunes.Controls.Add(new Label { Text = Tables.Tribunes[tribune], Bounds = new Rectangle(12, rowY + 3, 95, 18) });
                this.vip[tribune].SetBounds(column[0], rowY, 66, 21);
                this.seats[tribune].SetBounds(column[1], rowY, 66, 21);
                this.standing[tribune].SetBounds(column[2], rowY, 66, 21);
                this.heaters[tribune].SetBounds(column[3] + 18, rowY + 2, 18, 18);
                this.roofs[tribune].SetBounds(column[4] + 10, rowY + 2, 18, 18);
                this.tracks[tribune].SetBounds(column[5] + 18, rowY + 2, 18, 18);
                this.conditions[tribune].SetBounds(column[6], rowY, 88, 21);
                tribunes.Controls.AddRange(new Control[] { this.vip[tribune], this.seats[tribune],
                    this.standing[tribune], this.heaters[tribune], this.roofs[tribune], this.tracks[tribune],
                    this.conditions[tribune] });
                // Any place count change updates the total, including changes made while
                // RefreshValues fills the spinners.
                foreach (NumericUpDown places in new[] { this.vip[tribune], this.seats[tribune], this.standing[tribune] })
                    places.ValueChanged += (s, e) => this.ShowCapacity();
            }
            this.Controls.Add(tribunes);

            GroupBox comfort = new GroupBox { Text = "Stadionkomfort", Bounds = new Rectangle(8, 230, 598, 98) };
            comfort.Controls.Add(new Label { Text = "Anzeigetafel", Bounds = new Rectangle(12, 23, 90, 18) });
            this.scoreboard.SetBounds(110, 20, 220, 21);
            comfort.Controls.Add(this.scoreboard);
            foreach (CheckBox check in this.Comfort)
            {
                // Lays the boxes in a grid three wide: index 4, luxuryBoxes, lands at column 1,
                // row 1, that is x 207, y 72.
                check.SetBounds(12 + Array.IndexOf(this.Comfort, check) % 3 * 195,
                    48 + Array.IndexOf(this.Comfort, check) / 3 * 24, 180, 20);
                comfort.Controls.Add(check);
            }
            this.Controls.Add(comfort);

            this.save.SetBounds(8, 332, 110, 25);
            this.save.Click += (s, e) => this.Save();
            this.reload.SetBounds(124, 332, 110, 25);
            this.reload.Click += (s, e) => this.RefreshValues();
            this.status.SetBounds(240, 336, 366, 20);
            this.Controls.AddRange(new Control[] { this.save, this.reload, this.status });
        }

        internal void RefreshValues()
        {
            // Reads only when the game is running; otherwise `shown` becomes null, which disables
            // Save and clears the form.
            this.shown = this.IsGameRunning(true) ? this.game.ReadStadium(this.Club) : null;
            this.save.Enabled = this.shown != null;
            if (this.shown == null)
            {
                this.ClearAllFields(this, null);
                this.capacity.Text = "";
                this.status.Text = "Kein Stadion gefunden";
                return;
            }
            this.stadiumName.Text = this.shown.Name;
            this.city.Text = this.shown.City;
            for (int tribune = 0; tribune < 4; tribune++)
            {
                SetPlaces(this.vip[tribune], this.shown.Vip[tribune]);
                SetPlaces(this.seats[tribune], this.shown.Seats[tribune]);
                SetPlaces(this.standing[tribune], this.shown.Standing[tribune]);
                // TribuneBits packs three flags per tribune: bits 0-3 roof, 4-7 track, 8-11
                // heater. Tribune 2 with roof and heater gives 0x004 | 0x400.
                this.roofs[tribune].Checked = (this.shown.TribuneBits & (1 << tribune)) != 0;
                this.tracks[tribune].Checked = (this.shown.TribuneBits & (0x10 << tribune)) != 0;
                this.heaters[tribune].Checked = (this.shown.TribuneBits & (0x100 << tribune)) != 0;
                // Conditions map to entries in steps of 5, so a stored 13 selects entry 2; a level
                // past the table leaves no selection.
                int level = this.shown.Condition[tribune] / 5;
                this.conditions[tribune].SelectedIndex = level < Tables.StadiumConditions.Length ? level : -1;
            }
            // A scoreboard value outside the table leaves no selection.
            this.scoreboard.SelectedIndex = this.shown.Scoreboard < Tables.Scoreboards.Length ? this.shown.Scoreboard : -1;
            foreach (CheckBox check in this.Comfort)
                check.Checked = (this.shown.Comfort & (int)check.Tag) != 0;
            this.ShowCapacity();
            this.status.Text = "";
        }

        private void ShowCapacity()
        {
            // Sums all twelve spinners, four tribunes times three place kinds.
            int total = this.vip.Concat(this.seats).Concat(this.standing).Sum(n => (int)n.Value);
            this.capacity.Text = total.ToString("N0");
        }

        private void Save()
        {
            // Needs a prior successful read and checks again that the game is running.
            if (this.shown == null || !this.IsGameRunning(false))
                return;
            // Works on a copy so `shown` keeps the values as read for SaveStadium's comparison.
            Stadium wanted = this.shown.Clone();
            // A blank or whitespace-only name keeps the old one; the same holds for the city
            // below.
            wanted.Name = this.stadiumName.Text.Trim().Length > 0 ? this.stadiumName.Text.Trim() : this.shown.Name;
            wanted.City = this.city.Text.Trim().Length > 0 ? this.city.Text.Trim() : this.shown.City;
            // Bits above the low twelve stay as read; the low twelve are rebuilt from the check
            // boxes.
            int bits = wanted.TribuneBits & ~0x0FFF;
            for (int tribune = 0; tribune < 4; tribune++)
            {
                wanted.Vip[tribune] = (int)this.vip[tribune].Value;
                wanted.Seats[tribune] = (int)this.seats[tribune].Value;
                wanted.Standing[tribune] = (int)this.standing[tribune].Value;
                bits |= (this.roofs[tribune].Checked ? 1 << tribune : 0)
                    | (this.tracks[tribune].Checked ? 0x10 << tribune : 0)
                    | (this.heaters[tribune].Checked ? 0x100 << tribune : 0);
                // Writes a condition only when a different level is chosen, so a stored 13 is not
                // rounded to 10 on every save; choosing level 3 writes 15.
                if (this.conditions[tribune].SelectedIndex >= 0
                    && this.conditions[tribune].SelectedIndex != this.shown.Condition[tribune] / 5)
                    wanted.Condition[tribune] = this.conditions[tribune].SelectedIndex * 5;
            }
            wanted.TribuneBits = bits;
            // With no selection the scoreboard keeps its read value.
            if (this.scoreboard.SelectedIndex >= 0) wanted.Scoreboard = this.scoreboard.SelectedIndex;
            // Sets or clears each comfort bit; bits without a check box stay as read.
            foreach (CheckBox check in this.Comfort)
                wanted.Comfort = check.Checked ? wanted.Comfort | (int)check.Tag
                    : wanted.Comfort & ~(int)check.Tag;
            try
            {
                // On success the form is re-read to show the written state; status is set after
                // that because RefreshValues clears it.
                this.game.SaveStadium(this.shown, wanted);
                Logger.Debug("Stadion gespeichert");
                this.RefreshValues();
                this.status.Text = "Gespeichert";
            }
            catch (Exception ex)
            {
                // A failed write is logged and reported in status, and `shown` and the form keep
                // their current values.
                Logger.Error("Stadion konnte nicht gespeichert werden", ex);
                this.status.Text = "Fehler beim Speichern";
            }
        }

        private static NumericUpDown[] Places()
        {
            // Four spinners, one per tribune, each limited to 0 through 32767 with digit grouping.
            return Enumerable.Range(0, 4)
                .Select(_ => new NumericUpDown { Minimum = 0, Maximum = 32767, ThousandsSeparator = true }).ToArray();
        }

        private static CheckBox[] Checks()
        {
            return Enumerable.Range(0, 4).Select(_ => new CheckBox()).ToArray();
        }

        private static ComboBox DropDown(string[] items)
        {
            // DropDownList allows only listed items, so SelectedIndex is either -1 or a valid
            // index into the table.
            ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            box.Items.AddRange(items);
            return box;
        }

        private static void SetPlaces(NumericUpDown places, int value)
        {
            // Clamps into the spinner range, since NumericUpDown throws when Value is set outside
            // Minimum and Maximum; -5 shows 0 and 40000 shows 32767.
            places.Value = Math.Min(Math.Max(value, 0), (int)places.Maximum);
            places.Text = places.Value.ToString("N0");
        }
    }
}
