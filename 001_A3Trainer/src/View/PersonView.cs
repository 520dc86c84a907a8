/*
 * Edits one manager's personal record, read through A3Game for the number in Manager, together
 * with one dismissals flag shared by all managers. RefreshValues reads the record into shown,
 * copies its competency table into table, and fills the widgets. The level box chooses which row
 * of that table is shown. Before another row replaces it, TakeRow writes the edits of the current
 * row back into table. Save copies shown, takes over only the values the user changed, attaches
 * the edited table, and writes the dismissals flag only when it differs from the value read.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AnstossTrainer.Shared;
using A3_Trainer.Controller;
using A3_Trainer.Model;

namespace A3_Trainer.View
{
    /// <summary>
    /// The manager window's „Person" tab: the birthday (age derived from the
    /// game's current date), the nerves, the dismissals flag shared by all
    /// managers, and the manager level with its competencies per level.
    /// </summary>
    internal sealed class PersonView : TrainerView
    {
        /// <summary>The game's own cap on every competency.</summary>
        private const int MaxCompetency = 15;

        private readonly A3Game game;
        /// <summary>
        /// A zero minimum lets day, month and year show 0 when the stored birthday is not valid.
        /// </summary>
        private readonly NumericUpDown birthDay = new NumericUpDown { Minimum = 0, Maximum = 31 };
        private readonly NumericUpDown birthMonth = new NumericUpDown { Minimum = 0, Maximum = 12 };
        private readonly NumericUpDown birthYear = new NumericUpDown { Minimum = 0, Maximum = 3000 };
        private readonly Label age = new Label();
        private readonly CheckBox dismissals = new CheckBox { Text = "Entlassungen (für alle Manager)" };
        private readonly NumericUpDown nerves = new NumericUpDown { Minimum = 0, Maximum = 100 };
        /// <summary>
        /// The level is capped at MaxCompetency as well.
        /// </summary>
        private readonly NumericUpDown level = new NumericUpDown { Minimum = 0, Maximum = MaxCompetency };
        private readonly Label levelInForce = new Label();
        private readonly GroupBox competencyGroup = new GroupBox();
        private readonly NumericUpDown[] competencies = Tables.Competencies
            .Select(_ => new NumericUpDown { Minimum = 0, Maximum = MaxCompetency }).ToArray();
        private readonly Button save = new Button { Text = "Speichern" };
        private readonly Button reload = new Button { Text = "Neu laden" };
        private readonly Label status = new Label();

        /// <summary>
        /// Value read at refresh, so the flag is written only when the checkbox differs from it.
        /// </summary>
        private bool shownDismissals;
        private ManagerPerson shown;
        /// <summary>
        /// Working copy of the competency table. It is indexed by level row, then by the position
        /// in Tables.Competencies, and collects the edits of every row until Save.
        /// </summary>
        private int[][] table;
        /// <summary>
        /// Game date read at refresh. While it is null, no age is shown.
        /// </summary>
        private GameDate? today;
        /// <summary>
        /// Row currently shown in the boxes, or -1 when none is. With -1, TakeRow writes nothing.
        /// </summary>
        private int shownRow = -1;

        internal int Manager { get; set; } = 1;

        internal PersonView(ProcessMemory memory, A3Game game) : base(memory)
        {
            this.game = game;
            Size = new Size(614, 389);
            Font = new Font("Microsoft Sans Serif", 8.25f);
            BuildLayout();
            A3Theme.Apply(this);
        }

        protected override string GameDisplayName { get { return "Anstoss-3"; } }

        private void BuildLayout()
        {
            var person = new GroupBox { Text = "Person", Bounds = new Rectangle(8, 6, 598, 84) };
            person.Controls.Add(new Label { Text = "Geburtstag", Bounds = new Rectangle(12, 25, 170, 18) });
            birthDay.SetBounds(190, 22, 46, 21);
            birthMonth.SetBounds(240, 22, 46, 21);
            birthYear.SetBounds(290, 22, 62, 21);
            person.Controls.AddRange(new Control[] { birthDay, birthMonth, birthYear });
            person.Controls.Add(new Label { Text = "Alter", Bounds = new Rectangle(12, 53, 170, 18) });
            age.SetBounds(190, 53, 160, 18);
            person.Controls.Add(age);
            person.Controls.Add(new Label { Text = "Nervenkostüm", Bounds = new Rectangle(380, 25, 110, 18) });
            nerves.SetBounds(496, 22, 60, 21);
            person.Controls.Add(nerves);
            dismissals.SetBounds(380, 52, 210, 20);
            person.Controls.Add(dismissals);
            // The age is recomputed whenever any of the three birthday boxes changes.
            foreach (var birthday in new[] { birthDay, birthMonth, birthYear })
                birthday.ValueChanged += delegate { age.Text = AgeText(); };
            Controls.Add(person);

            var level = new GroupBox { Text = "Managerlevel", Bounds = new Rectangle(8, 96, 598, 56) };
            level.Controls.Add(new Label { Text = "Level", Bounds = new Rectangle(12, 25, 170, 18) });
            this.level.SetBounds(190, 22, 60, 21);
            levelInForce.SetBounds(260, 25, 330, 18);
            level.Controls.AddRange(new Control[] { this.level, levelInForce });
            // Changing the level first stores the edits of the shown row, then loads the new row.
            this.level.ValueChanged += delegate { ShowRow(); };
            Controls.Add(level);

            competencyGroup.Bounds = new Rectangle(8, 158, 598, 192);
            for (var i = 0; i < competencies.Length; i++)
            {
                // Competency rows are 24 pixels apart, starting 20 pixels below the group's top.
                var top = 20 + i * 24;
                competencyGroup.Controls.Add(new Label
                {
                    Text = Tables.Competencies[i],
                    Bounds = new Rectangle(12, top + 3, 170, 18)
                });
                competencies[i].SetBounds(190, top, 60, 21);
                competencyGroup.Controls.Add(competencies[i]);
            }
            Controls.Add(competencyGroup);

            save.SetBounds(8, 356, 110, 25);
            save.Click += delegate { Save(); };
            reload.SetBounds(124, 356, 110, 25);
            reload.Click += delegate { RefreshValues(); };
            status.SetBounds(240, 360, 366, 20);
            Controls.AddRange(new Control[] { save, reload, status });
        }

        /// <summary>Pulls the manager's data and renders it in the widgets.</summary>
        internal void RefreshValues()
        {
            shown = IsGameRunning() ? game.ReadPerson(Manager) : null;
            save.Enabled = shown != null;
            // The reset comes before the level is set, so TakeRow cannot copy the previous widgets
            // into the freshly read table.
            shownRow = -1;
            if (shown == null)
            {
                ClearAllFields(this);
                age.Text = levelInForce.Text = competencyGroup.Text = "";
                status.Text = "Kein Spiel verbunden";
                return;
            }
            // today must be read before AgeText uses it below.
            today = game.Today();
            table = shown.Clone().Competencies;
            var birthday = shown.Birthday;
            SetNumber(birthDay, birthday.IsValid ? birthday.Day : 0);
            SetNumber(birthMonth, birthday.IsValid ? birthday.Month : 0);
            SetNumber(birthYear, birthday.IsValid ? birthday.Year : 0);
            age.Text = AgeText();
            dismissals.Checked = shownDismissals = game.ReadDismissals();
            SetNumber(nerves, shown.Nerves);
            SetNumber(level, shown.Level);
            // Called directly as well, because setting level raises ValueChanged only when the
            // number actually changes.
            ShowRow();
            status.Text = "";
        }

        /// <summary>
        /// Shows the competency row of the level the game uses for the level
        /// entered above.
        /// </summary>
        private void ShowRow()
        {
            if (shown == null) return;
            TakeRow();
            // Example: entering level 7 where the game uses level 5 shows row 5 and the note "im
            // Spiel: Level 5".
            shownRow = shown.LevelInForce((int)level.Value);
            levelInForce.Text = shownRow == (int)level.Value ? "" : "im Spiel: Level " + shownRow;
            competencyGroup.Text = "Fähigkeiten auf Level " + shownRow;
            for (var i = 0; i < competencies.Length; i++)
                SetNumber(competencies[i], table[shownRow][i]);
        }

        /// <summary>Writes the shown row back into the table.</summary>
        private void TakeRow()
        {
            if (shownRow < 0) return;
            var row = table[shownRow];
            for (var i = 0; i < competencies.Length; i++)
            {
                // only values changed in the box are taken, so values outside
                // the box's range stay as they are
                if ((int)competencies[i].Value != Math.Min(Math.Max(row[i], 0), MaxCompetency))
                    row[i] = (int)competencies[i].Value;
            }
        }

        private static void SetNumber(NumericUpDown number, int value)
        {
            // Clamps the value into the box's range first, because NumericUpDown throws on values
            // outside Minimum and Maximum.
            number.Value = Math.Min(Math.Max(value, (int)number.Minimum), (int)number.Maximum);
            number.Text = number.Value.ToString();
        }

        private GameDate EnteredBirthday()
        {
            // GameDate takes year, month, day in that order.
            return new GameDate((int)birthYear.Value, (int)birthMonth.Value, (int)birthDay.Value);
        }

        /// <summary>The entered birthday's age on the game's current date.</summary>
        private string AgeText()
        {
            // A date that does not exist, such as day 0 or a 31st of February, leaves the age
            // blank.
            return today == null || !EnteredBirthday().Exists ? "" : EnteredBirthday().AgeOn(today.Value).ToString();
        }

        private void Save()
        {
            if (shown == null || !IsGameRunning(false)) return;
            var data = shown.Clone();
            data.Birthday = EnteredBirthday();
            // An unchanged birthday passes even if it does not exist. A changed one must be a real
            // date.
            if (!data.Birthday.Equals(shown.Birthday) && !data.Birthday.Exists)
            {
                status.Text = "Ungültiges Geburtsdatum";
                return;
            }
            // The stored value is clamped to 0–100 as the box does, so an out-of-range value that
            // the box did not change stays.
            if ((int)nerves.Value != Math.Min(Math.Max(shown.Nerves, 0), 100)) data.Nerves = (int)nerves.Value;
            // Only the upper cap is applied here, matching the clamp used when the box was filled,
            // since the level box's minimum is 0.
            if ((int)level.Value != Math.Min(shown.Level, (int)level.Maximum)) data.Level = (int)level.Value;
            // Takes the edits of the visible row before the table is copied, so they are saved
            // too.
            TakeRow();
            // Each row is cloned, so data does not share arrays with table.
            data.Competencies = table.Select(row => (int[])row.Clone()).ToArray();
            try
            {
                game.SavePerson(shown, data);
                // Written only after the person record has been saved, and only when the checkbox
                // was changed.
                if (dismissals.Checked != shownDismissals) game.SaveDismissals(dismissals.Checked);
                Logger.Debug("Manager (Person) gespeichert");
                // The status is set after RefreshValues because the refresh clears it.
                RefreshValues();
                status.Text = "Gespeichert";
            }
            catch (Exception ex)
            {
                Logger.Error("Manager (Person) konnte nicht gespeichert werden", ex);
                status.Text = "Fehler beim Speichern";
            }
        }
    }
}
