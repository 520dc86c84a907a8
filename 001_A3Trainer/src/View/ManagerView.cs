/*
 * Edits the data of the manager chosen by number through Manager, which is 1 by default. The data
 * covers the names, the contract terms, private money, popularity with media, public and fans, and
 * the board's trust base. RefreshValues reads a ClubInfo snapshot with ReadClubInfo, fills the
 * inputs through ClubView.SetNumber and adds text ratings from Tables. Save clones the snapshot,
 * copies every input back and passes the old and new objects to SaveClubInfo, then reloads. Save
 * does nothing until a RefreshValues call has found a manager.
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
    /// „Manager“: the manager's names, contract, private money, popularity and the board's trust.
    /// </summary>
    internal sealed class ManagerView : TrainerView
    {
        private readonly A3Game game;
        /// <summary>
        /// The snapshot as last read; it is null when no manager was found and is passed to
        /// SaveClubInfo as the original.
        /// </summary>
        private ClubInfo shown;

        /// <summary>
        /// The length limits are 9 characters for the first name and 15 for the last name.
        /// </summary>
        private readonly TextBox firstName = new TextBox { MaxLength = 9 };
        private readonly TextBox lastName = new TextBox { MaxLength = 15 };
        /// <summary>
        /// All money boxes are made by ClubView.Money with int.MinValue as its argument.
        /// </summary>
        private readonly NumericUpDown salary = ClubView.Money(int.MinValue);
        private readonly NumericUpDown pointBonus = ClubView.Money(int.MinValue);
        private readonly NumericUpDown cupBonus = ClubView.Money(int.MinValue);
        private readonly NumericUpDown titleBonus = ClubView.Money(int.MinValue);
        private readonly NumericUpDown goalBonus = ClubView.Money(int.MinValue);
        /// <summary>
        /// The contract length box allows 0 to 65535.
        /// </summary>
        private readonly NumericUpDown years = new NumericUpDown { Maximum = ushort.MaxValue };
        private readonly CheckBox clubOption = new CheckBox { Text = "Option Verein auf Verlängerung" };
        private readonly CheckBox exitClause = new CheckBox { Text = "Ausstiegsklausel" };
        private readonly NumericUpDown privateMoney = ClubView.Money(int.MinValue);
        /// <summary>
        /// The three popularity boxes, made by Percent, are in the order media, public, fans; the
        /// values and rating labels use the same order.
        /// </summary>
        private readonly NumericUpDown[] popularity = { Percent(), Percent(), Percent() };
        private readonly Label[] popularityText = { new Label(), new Label(), new Label() };
        /// <summary>
        /// The trust base box spans the short range.
        /// </summary>
        private readonly NumericUpDown trust = new NumericUpDown { Minimum = short.MinValue, Maximum = short.MaxValue };
        private readonly Label trustText = new Label();
        private readonly Button save = new Button { Text = "Speichern" };
        private readonly Button reload = new Button { Text = "Neu laden" };
        private readonly Label status = new Label();

        /// <summary>
        /// The number of the manager to read; it defaults to 1 and is used again in the save log
        /// line.
        /// </summary>
        internal int Manager { get; set; } = 1;

        internal ManagerView(ProcessMemory memory, A3Game game) : base(memory)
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
            var y = 22;

            // Two columns of rows; x is the column's left edge.
            void Add(GroupBox group, int x, string caption, Control input, int width)
            {
                group.Controls.Add(new Label { Text = caption, Bounds = new Rectangle(x + 12, y + 3, 130, 18) });
                input.SetBounds(x + 145, y, width, 21);
                group.Controls.Add(input);
                y += 27;
            }

            var person = new GroupBox { Text = "Manager", Bounds = new Rectangle(8, 6, 598, 75) };
            // The first name and last name take rows y = 22 and 49 in the left column; y is then
            // reset so private money starts the right column at the top.
            Add(person, 0, "Vorname", firstName, 140); Add(person, 0, "Name", lastName, 140);
            y = 22;
            Add(person, 300, "Privatvermögen", privateMoney, 120);
            Controls.Add(person);
            var contract = new GroupBox { Text = "Vertrag", Bounds = new Rectangle(8, 86, 598, 130) };
            y = 22;
            Add(contract, 0, "Gehalt", salary, 120); Add(contract, 0, "Punktprämie", pointBonus, 120);
            Add(contract, 0, "Pokalprämie", cupBonus, 120); Add(contract, 0, "Titelprämie", titleBonus, 120);
            y = 22;
            Add(contract, 300, "Torprämie", goalBonus, 120); Add(contract, 300, "Laufzeit (Jahre)", years, 60);
            // After the goal bonus and contract length rows, y is 76, so the two checkboxes sit at
            // y = 76 and 100 below them in the right column.
            clubOption.SetBounds(312, y, 270, 20); exitClause.SetBounds(312, y + 24, 270, 20);
            contract.Controls.AddRange(new Control[] { clubOption, exitClause });
            Controls.Add(contract);
            var standing = new GroupBox { Text = "Beliebtheit und Vertrauen", Bounds = new Rectangle(8, 222, 598, 104) };
            string[] names = { "Medien", "Öffentlichkeit", "Fans" };
            y = 22;
            for (int i = 0; i < 3; i++)
            {
                // The rating label is placed before Add advances y, so it shares the row of its
                // box and sits just right of it (box 145 to 205, label from 215).
                popularityText[i].SetBounds(215, y + 3, 95, 18);
                standing.Controls.Add(popularityText[i]);
                Add(standing, 0, names[i], popularity[i], 60);
            }
            y = 22;
            Add(standing, 300, "Vertrauen (Basis)", trust, 60);
            // Add has already moved y to 49, so the trust text sits below the trust box and has
            // room for two lines.
            trustText.SetBounds(312, y + 3, 276, 36);
            standing.Controls.Add(trustText);
            Controls.Add(standing);
            save.SetBounds(8, 332, 110, 25); save.Click += delegate { Save(); };
            reload.SetBounds(124, 332, 110, 25); reload.Click += delegate { RefreshValues(); };
            status.SetBounds(240, 336, 366, 20);
            Controls.AddRange(new Control[] { save, reload, status });
        }

        internal void RefreshValues()
        {
            // The lookup is by manager number, and nothing is read while the game is not running.
            shown = IsGameRunning() ? game.ReadClubInfo(Manager) : null;
            save.Enabled = shown != null;
            if (shown == null)
            {
                ClearAllFields(this);
                // The rating labels and the trust text are emptied here as well, so no stale
                // ratings remain.
                foreach (Label text in popularityText) text.Text = "";
                trustText.Text = "";
                status.Text = "Kein Manager gefunden";
                return;
            }
            firstName.Text = shown.ManagerFirstName;
            lastName.Text = shown.ManagerLastName;
            ClubView.SetNumber(salary, shown.ManagerSalary);
            ClubView.SetNumber(pointBonus, shown.PointBonus);
            ClubView.SetNumber(cupBonus, shown.CupBonus);
            ClubView.SetNumber(titleBonus, shown.TitleBonus);
            ClubView.SetNumber(goalBonus, shown.GoalBonus);
            ClubView.SetNumber(years, shown.ContractYears);
            clubOption.Checked = shown.ClubOption;
            exitClause.Checked = shown.ExitClause;
            ClubView.SetNumber(privateMoney, shown.ManagerPrivateMoney);
            int[] values = { shown.MediaPopularity, shown.PublicPopularity, shown.FanPopularity };
            // The boxes hold the stored values, including the raw FanPopularity.
            for (int i = 0; i < 3; i++) ClubView.SetNumber(popularity[i], values[i]);
            // The fans' popularity is shown as the game weighs it.
            popularityText[0].Text = Tables.Popularity(shown.MediaPopularity);
            popularityText[1].Text = Tables.Popularity(shown.PublicPopularity);
            // The fan box edits FanPopularity, but its text rates ShownFanPopularity and shows
            // that number in brackets, so the two can differ.
            popularityText[2].Text = Tables.Popularity(shown.ShownFanPopularity) + " (" + shown.ShownFanPopularity + ")";
            ClubView.SetNumber(trust, shown.BoardTrustBase);
            // The text uses the current BoardTrust and the club's name, while the box edits
            // BoardTrustBase, so saving a new base does not set this percentage directly.
            trustText.Text = shown.BoardTrust + " %: " + Tables.BoardTrust(shown.BoardTrust, shown.Name);
            status.Text = "";
        }

        private void Save()
        {
            if (shown == null || !IsGameRunning(false)) return;
            // Edits go into a clone, so `shown` keeps the values as read for SaveClubInfo.
            var data = shown.Clone();
            // An empty name keeps the old one.
            if (firstName.Text.Trim().Length > 0) data.ManagerFirstName = firstName.Text.Trim();
            if (lastName.Text.Trim().Length > 0) data.ManagerLastName = lastName.Text.Trim();
            data.ManagerSalary = (int)salary.Value;
            data.PointBonus = (int)pointBonus.Value;
            data.CupBonus = (int)cupBonus.Value;
            data.TitleBonus = (int)titleBonus.Value;
            data.GoalBonus = (int)goalBonus.Value;
            // The boxes' ranges fit in int: 0 to 65535 for years and 0 to 255 for each popularity.
            data.ContractYears = (int)years.Value;
            data.ClubOption = clubOption.Checked;
            data.ExitClause = exitClause.Checked;
            data.ManagerPrivateMoney = (int)privateMoney.Value;
            data.MediaPopularity = (int)popularity[0].Value;
            data.PublicPopularity = (int)popularity[1].Value;
            data.FanPopularity = (int)popularity[2].Value;
            data.BoardTrustBase = (int)trust.Value;
            try
            {
                game.SaveClubInfo(shown, data);
                Logger.Debug("Manager " + Manager + " gespeichert");
                // The reload shows the values the game now holds; the status is set afterwards
                // because RefreshValues clears it.
                RefreshValues();
                status.Text = "Gespeichert";
            }
            catch (Exception ex)
            {
                Logger.Error("Manager konnte nicht gespeichert werden", ex);
                status.Text = "Fehler beim Speichern";
            }
        }

        private static NumericUpDown Percent()
        {
            // The minimum stays at the default 0, so each popularity box accepts 0 to 255.
            return new NumericUpDown { Maximum = 255 };
        }
    }
}
