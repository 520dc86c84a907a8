/*
 * Shows and edits the board data of the club chosen by Club: the president, the opposition leader,
 * the founding date and four record counters. RefreshValues reads a ClubBoard snapshot into
 * `shown` while the game is running and fills the boxes from it. The Save button is enabled only
 * when a snapshot exists. Save clones that snapshot and overlays the edited values. It rejects
 * changed dates that do not exist, then passes the old and new objects to SaveBoard and reloads.
 * RefreshValues must therefore run after Club is set and before any save.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AnstossTrainer.Shared;
using A3_Trainer.Controller;
using A3_Trainer.Model;

namespace A3_Trainer.View
{
    /// <summary>
    /// „Präsidium“: president and opposition leader, the founding date and the club's record.
    /// </summary>
    internal sealed class BoardView : TrainerView
    {
        private readonly A3Game game;
        /// <summary>
        /// The snapshot as last read; it is null when no club was found, and Save relies on it as
        /// the unchanged original.
        /// </summary>
        private ClubBoard shown;

        /// <summary>
        /// Index 0 is the president and index 1 the opposition, matching the title order in
        /// BuildLayout and the member order in RefreshValues and Save.
        /// </summary>
        private readonly TextBox[] firstNames = { new TextBox { MaxLength = 31 }, new TextBox { MaxLength = 31 } };
        private readonly TextBox[] lastNames = { new TextBox { MaxLength = 31 }, new TextBox { MaxLength = 31 } };
        /// <summary>
        /// Each date is a day, month and year triple of boxes made by DateBoxes.
        /// </summary>
        private readonly NumericUpDown[][] birthdays = { DateBoxes(), DateBoxes() };
        private readonly NumericUpDown[] founded = DateBoxes();
        private readonly NumericUpDown[] record = new NumericUpDown[4];
        /// <summary>
        /// The order is Goals, Conceded, Games, Points; RefreshValues and Save index the record
        /// boxes in the same order.
        /// </summary>
        private static readonly string[] RecordNames = { "Tore", "Gegentore", "Spiele", "Punkte" };
        private readonly Button save = new Button { Text = "Speichern" };
        private readonly Button reload = new Button { Text = "Neu laden" };
        private readonly Label status = new Label();

        /// <summary>
        /// The club whose board is read and written; set it before calling RefreshValues.
        /// </summary>
        internal ClubKey Club { get; set; }

        internal BoardView(ProcessMemory memory, A3Game game) : base(memory)
        {
            this.game = game;
            Size = new Size(614, 389);
            Font = new Font("Microsoft Sans Serif", 8.25f);
            // The maximum allows any non-negative int; the minimum stays at the default 0, which
            // is why RefreshValues clamps negative values.
            for (int i = 0; i < record.Length; i++) record[i] = new NumericUpDown { Maximum = int.MaxValue };
            BuildLayout();
            // The theme is applied after the layout is built, so every added control is coloured.
            A3Theme.Apply(this);
        }

        protected override string GameDisplayName { get { return "Anstoss-3"; } }

        private void BuildLayout()
        {
            string[] titles = { "Präsident", "Opposition" };
            for (int m = 0; m < 2; m++)
            {
                // The two person groups are stacked 100 pixels apart: the president at y = 6 and
                // the opposition at y = 106.
                var person = new GroupBox { Text = titles[m], Bounds = new Rectangle(8, 6 + m * 100, 598, 94) };
                person.Controls.Add(new Label { Text = "Vorname", Bounds = new Rectangle(12, 25, 100, 18) });
                firstNames[m].SetBounds(120, 22, 160, 21);
                person.Controls.Add(new Label { Text = "Name", Bounds = new Rectangle(300, 25, 60, 18) });
                lastNames[m].SetBounds(370, 22, 200, 21);
                person.Controls.AddRange(new Control[] { firstNames[m], lastNames[m] });
                PlaceDate(person, "Geburtstag", birthdays[m], 52);
                Controls.Add(person);
            }
            var club = new GroupBox { Text = "Verein", Bounds = new Rectangle(8, 206, 598, 120) };
            PlaceDate(club, "Gegründet", founded, 22);
            for (int i = 0; i < record.Length; i++)
            {
                // i % 2 picks the column and i / 2 the row; for example "Punkte" (i = 3) lands at
                // x = 312, y = 84.
                club.Controls.Add(new Label { Text = RecordNames[i], Bounds = new Rectangle(12 + i % 2 * 300, 57 + i / 2 * 27, 100, 18) });
                record[i].SetBounds(120 + i % 2 * 300, 54 + i / 2 * 27, 100, 21);
                club.Controls.Add(record[i]);
            }
            Controls.Add(club);
            save.SetBounds(8, 332, 110, 25); save.Click += delegate { Save(); };
            reload.SetBounds(124, 332, 110, 25); reload.Click += delegate { RefreshValues(); };
            status.SetBounds(240, 336, 366, 20);
            Controls.AddRange(new Control[] { save, reload, status });
        }

        internal void RefreshValues()
        {
            // Nothing is read unless the game is running, and a failed lookup leaves `shown` null.
            shown = IsGameRunning() ? game.ReadBoard(Club) : null;
            save.Enabled = shown != null;
            if (shown == null)
            {
                ClearAllFields(this);
                status.Text = "Kein Verein gefunden";
                return;
            }
            // Both the display loop and Save index the members through the same two-element array,
            // so index m matches the text boxes.
            BoardMember[] members = { shown.President, shown.Opposition };
            for (int m = 0; m < 2; m++)
            {
                firstNames[m].Text = members[m].FirstName;
                lastNames[m].Text = members[m].LastName;
                SetDate(birthdays[m], members[m].Birthday);
            }
            SetDate(founded, shown.Founded);
            int[] values = { shown.Goals, shown.Conceded, shown.Games, shown.Points };
            // A NumericUpDown rejects values below its minimum of 0, so a negative count is shown
            // as 0.
            for (int i = 0; i < record.Length; i++) record[i].Value = Math.Max(values[i], 0);
            status.Text = "";
        }

        private void Save()
        {
            if (shown == null || !IsGameRunning(false)) return;
            // Edits go into a clone, so `shown` still holds the values as read when both are
            // handed to SaveBoard.
            var data = shown.Clone();
            BoardMember[] members = { data.President, data.Opposition };
            for (int m = 0; m < 2; m++)
            {
                // An empty name keeps the old one.
                if (firstNames[m].Text.Trim().Length > 0) members[m].FirstName = firstNames[m].Text.Trim();
                if (lastNames[m].Text.Trim().Length > 0) members[m].LastName = lastNames[m].Text.Trim();
                // Birthdays are always taken from the boxes, unlike names, which may be left
                // empty.
                members[m].Birthday = GetDate(birthdays[m]);
            }
            data.Founded = GetDate(founded);
            // A changed date must exist; an unchanged one is kept as it was read.
            if (!data.Founded.Equals(shown.Founded) && !data.Founded.Exists
                || !data.President.Birthday.Equals(shown.President.Birthday) && !data.President.Birthday.Exists
                || !data.Opposition.Birthday.Equals(shown.Opposition.Birthday) && !data.Opposition.Birthday.Exists)
            {
                status.Text = "Ungültiges Datum";
                return;
            }
            // The record boxes stay within 0 to int.MaxValue, so these casts always fit.
            data.Goals = (int)record[0].Value;
            data.Conceded = (int)record[1].Value;
            data.Games = (int)record[2].Value;
            data.Points = (int)record[3].Value;
            try
            {
                game.SaveBoard(shown, data);
                Logger.Debug("Präsidium gespeichert");
                // Reloading shows what the game now holds; the status is set afterwards because
                // RefreshValues clears it.
                RefreshValues();
                status.Text = "Gespeichert";
            }
            catch (Exception ex)
            {
                Logger.Error("Präsidium konnte nicht gespeichert werden", ex);
                status.Text = "Fehler beim Speichern";
            }
        }

        /// <summary>Day, month and year boxes.</summary>
        private static NumericUpDown[] DateBoxes()
        {
            // The limits are 31, 12 and 3000, and each minimum stays at 0, so zeros can show an
            // unusable date.
            return new[] { new NumericUpDown { Maximum = 31 }, new NumericUpDown { Maximum = 12 }, new NumericUpDown { Maximum = 3000 } };
        }

        private static void PlaceDate(GroupBox group, string caption, NumericUpDown[] date, int y)
        {
            group.Controls.Add(new Label { Text = caption, Bounds = new Rectangle(12, y + 3, 100, 18) });
            // The three boxes sit side by side at x = 120, 170 and 220, in the order day, month,
            // year.
            date[0].SetBounds(120, y, 46, 21);
            date[1].SetBounds(170, y, 46, 21);
            date[2].SetBounds(220, y, 62, 21);
            group.Controls.AddRange(date);
        }

        private static void SetDate(NumericUpDown[] date, GameDate value)
        {
            // A date outside the boxes' range shows as zeros.
            bool fits = value.Day <= 31 && value.Month <= 12 && value.Year <= 3000;
            date[0].Value = fits ? value.Day : 0;
            date[1].Value = fits ? value.Month : 0;
            date[2].Value = fits ? value.Year : 0;
        }

        private static GameDate GetDate(NumericUpDown[] date)
        {
            // The GameDate constructor takes year, month, day, which is the reverse of the box
            // order.
            return new GameDate((int)date[2].Value, (int)date[1].Value, (int)date[0].Value);
        }
    }
}
