/*
 * Edits one club's identity record, read through A3Game for the club in Club: fans, board,
 * finances, region, media-city flag, and the friend and rival clubs. RefreshValues reads the
 * record into shown and fills the widgets. Save copies shown, overlays each widget's value, and
 * passes both the old and the new record to SaveIdentity, then reads again. Most drop-down indexes
 * are the stored values themselves, while friend and rival map through numbers to club numbers.
 * When no game is running or no record is read, the fields are cleared and Save is disabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AnstossTrainer.Shared;
using A3_Trainer.Controller;
using A3_Trainer.Model;

namespace A3_Trainer.View
{
    /// <summary>
    /// „Vereinsidentität“ — everything the manager sees but the roster does not
    /// say: the supporters, the board, the rivalries, the media city.
    /// </summary>
    internal sealed class IdentityView : TrainerView
    {
        /// <summary>
        /// Placeholder that is always the first entry of the friend and rival lists and stands for
        /// "no club", which is stored as -1.
        /// </summary>
        private const string None = "–";

        private readonly A3Game game;
        private ClubIdentity shown;

        private readonly TextBox fanName = new TextBox { MaxLength = 19 };
        private readonly ComboBox fanCrowd = DropDown();
        private readonly ComboBox maxFanCrowd = DropDown();
        private readonly ComboBox fanType = DropDown();
        private readonly ComboBox hooligans = DropDown();
        private readonly ComboBox financialPower = DropDown();
        private readonly ComboBox region = DropDown();
        private readonly CheckBox mediaCity = new CheckBox { Text = "Medienstadt" };
        private readonly ComboBox board = DropDown();
        private readonly ComboBox friend = DropDown();
        private readonly ComboBox rival = DropDown();
        private readonly Button save = new Button { Text = "Speichern" };
        private readonly Button reload = new Button { Text = "Neu laden" };
        private readonly Label status = new Label();

        /// <summary>
        /// Club numbers in the same order as the friend and rival entries after None, so list index
        /// i maps to numbers[i - 1]. It is rebuilt on every refresh.
        /// </summary>
        private List<int> numbers = new List<int>();

        internal ClubKey Club { get; set; }

        internal IdentityView(ProcessMemory memory, A3Game game) : base(memory)
        {
            this.game = game;
            Size = new Size(614, 389);
            Font = new Font("Microsoft Sans Serif", 8.25f);
            fanCrowd.Items.AddRange(Tables.FanCrowds);
            maxFanCrowd.Items.AddRange(Tables.FanCrowds);
            fanType.Items.AddRange(Tables.FanTypes);
            hooligans.Items.AddRange(Tables.Hooligans);
            financialPower.Items.AddRange(Tables.FinancialPowers);
            region.Items.AddRange(Tables.Regions);
            board.Items.AddRange(Tables.Boards);
            BuildLayout();
            A3Theme.Apply(this);
        }

        protected override string GameDisplayName { get { return "Anstoss-3"; } }

        private void BuildLayout()
        {
            var fans = new GroupBox { Text = "Fans", Bounds = new Rectangle(8, 6, 598, 156) };
            var y = 22;

            // Places a caption and its input on the row at y and moves y down 27 pixels, so the
            // rows in a group fall at 22, 49, 76, 103 and 130.
            void Add(GroupBox group, string caption, Control input, int width)
            {
                group.Controls.Add(new Label { Text = caption, Bounds = new Rectangle(12, y + 3, 170, 18) });
                input.SetBounds(190, y, width, 21);
                group.Controls.Add(input);
                y += 27;
            }

            Add(fans, "Fanbezeichnung", fanName, 160); Add(fans, "Fanaufkommen", fanCrowd, 160);
            Add(fans, "Max. Fanaufkommen", maxFanCrowd, 160); Add(fans, "Art der Fans", fanType, 160);
            Add(fans, "Hooligans", hooligans, 160);
            Controls.Add(fans);
            var club = new GroupBox { Text = "Verein", Bounds = new Rectangle(8, 168, 598, 156) };
            y = 22;
            Add(club, "Vorstand", board, 160); Add(club, "Finanzkraft", financialPower, 160);
            Add(club, "Fanfreundschaft mit", friend, 220); Add(club, "Erzrivale", rival, 220);
            // At this point y is 130, the row Region takes next, so the checkbox sits to the right
            // of the Region drop-down on the same row.
            mediaCity.SetBounds(360, y, 120, 21); club.Controls.Add(mediaCity);
            Add(club, "Region", region, 160);
            Controls.Add(club);
            save.SetBounds(8, 332, 110, 25); save.Click += delegate { Save(); };
            reload.SetBounds(124, 332, 110, 25); reload.Click += delegate { RefreshValues(); };
            status.SetBounds(240, 336, 366, 20);
            Controls.AddRange(new Control[] { save, reload, status });
        }

        /// <summary>Pulls the club's identity and refills every widget.</summary>
        internal void RefreshValues()
        {
            shown = IsGameRunning() ? game.ReadIdentity(Club) : null;
            save.Enabled = shown != null;
            if (shown == null)
            {
                ClearAllFields(this);
                status.Text = "Kein Verein gefunden";
                return;
            }
            // Only clubs of the same country are offered, and the club itself is left out, so it
            // cannot be its own friend or rival.
            var others = game.CountryClubs(Club.Country).Where(c => c.Key != Club.Number).ToList();
            numbers = others.Select(c => c.Key).ToList();
            foreach (var list in new[] { friend, rival })
            {
                list.Items.Clear();
                list.Items.Add(None);
                list.Items.AddRange(others.Select(c => (object)c.Value).ToArray());
            }
            fanName.Text = shown.FanName;
            Select(fanCrowd, shown.FanCrowd);
            Select(maxFanCrowd, shown.MaxFanCrowd);
            Select(fanType, shown.FanType);
            Select(hooligans, shown.Hooligans);
            Select(financialPower, shown.FinancialPower);
            Select(region, shown.Region);
            mediaCity.Checked = shown.MediaCity;
            Select(board, shown.Board);
            // a negative number ("no one") is the first entry, a club not in the list has none
            friend.SelectedIndex = ListIndex(shown.Friend);
            rival.SelectedIndex = ListIndex(shown.Rival);
            status.Text = "";
        }

        /// <summary>
        /// Inverse of Number: -1 leaves the combo blank, so Number later returns the old value
        /// instead of overwriting it.
        /// </summary>
        private int ListIndex(int number)
        {
            if (number < 0) return 0;
            return numbers.Contains(number) ? numbers.IndexOf(number) + 1 : -1;
        }

        private int Number(ComboBox list, int old)
        {
            // A blank combo keeps the stored club number, so a friend or rival from another
            // country survives a save unchanged.
            if (list.SelectedIndex < 0) return old;
            return list.SelectedIndex == 0 ? -1 : numbers[list.SelectedIndex - 1];
        }

        private void Save()
        {
            if (shown == null || !IsGameRunning(false)) return;
            var data = shown.Clone();
            // A name that is empty or only spaces keeps the stored name. Otherwise the trimmed
            // text is saved.
            data.FanName = fanName.Text.Trim().Length > 0 ? fanName.Text.Trim() : shown.FanName;
            data.FanCrowd = Picked(fanCrowd, shown.FanCrowd);
            data.MaxFanCrowd = Picked(maxFanCrowd, shown.MaxFanCrowd);
            // Tables.FanCrowds runs from the largest crowd down, so the larger index keeps the
            // crowd at or below the maximum.
            data.FanCrowd = Math.Max(data.FanCrowd, data.MaxFanCrowd);
            data.FanType = Picked(fanType, shown.FanType);
            data.Hooligans = Picked(hooligans, shown.Hooligans);
            data.FinancialPower = Picked(financialPower, shown.FinancialPower);
            data.Region = Picked(region, shown.Region);
            data.MediaCity = mediaCity.Checked;
            data.Board = Picked(board, shown.Board);
            data.Friend = Number(friend, shown.Friend);
            data.Rival = Number(rival, shown.Rival);
            try
            {
                // RefreshValues runs before the status is set, because it clears the status text
                // itself and would wipe "Gespeichert".
                game.SaveIdentity(shown, data);
                Logger.Debug("Vereinsidentität gespeichert");
                RefreshValues();
                status.Text = "Gespeichert";
            }
            catch (Exception ex)
            {
                Logger.Error("Vereinsidentität konnte nicht gespeichert werden", ex);
                status.Text = "Fehler beim Speichern";
            }
        }

        private static ComboBox DropDown()
        {
            return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        }

        /// <summary>
        /// Values outside the table leave the combo blank. Picked then returns the stored value, so
        /// unknown codes are written back untouched.
        /// </summary>
        private static void Select(ComboBox list, int value)
        {
            list.SelectedIndex = value >= 0 && value < list.Items.Count ? value : -1;
        }

        /// <summary>
        /// The selected index is the value that gets stored. No selection keeps old.
        /// </summary>
        private static int Picked(ComboBox list, int old)
        {
            return list.SelectedIndex < 0 ? old : list.SelectedIndex;
        }
    }
}
