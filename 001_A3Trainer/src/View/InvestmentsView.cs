/*
 * Shows the deposits of one club in the running Anstoss-3 game as a list, and lets the user
 * correct a deposit's value, open a new deposit, and edit the price indices that all clubs share.
 * RefreshValues reads everything through A3Game and rebuilds the list. Selecting a row loads it
 * into the form below it. Each write goes through Run, which logs the change, reloads, and then
 * reports the result in the status label. Club must be set before RefreshValues; writes are only
 * offered after a refresh has found that club.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using A3_Trainer.Controller;
using A3_Trainer.Model;
using AnstossTrainer.Shared;

namespace A3_Trainer.View
{
    /// <summary>
    /// Every edit control is a field so that RefreshValues and the click handlers can read and
    /// update it after the layout is built.
    /// </summary>
    internal sealed class InvestmentsView : TrainerView
    {
        private readonly A3Game game;
        private readonly ListView list = new ListView();
        private readonly ComboBox partner = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// The upper bound equals Int32.MaxValue, and the step of 100000 matches the default amount
        /// for a new deposit.
        /// </summary>
        private readonly NumericUpDown amount = new NumericUpDown { Minimum = 0, Maximum = 2147483647, ThousandsSeparator = true, Increment = 100000, Value = 100000 };
        private readonly Button setValue = new Button { Text = "Wert setzen" };
        private readonly Button add = new Button { Text = "Neu anlegen" };
        /// <summary>
        /// One index editor is created per entry in Tables.InvestmentPartners, so indices,
        /// shownIndices and the partner table share the same order and length.
        /// </summary>
        private readonly NumericUpDown[] indices = Tables.InvestmentPartners
            .Select(_ => new NumericUpDown { Minimum = 1, Maximum = 32767 }).ToArray();
        private readonly Button saveIndices = new Button { Text = "Indizes setzen" };
        private readonly Button reload = new Button { Text = "Neu laden" };
        private readonly Label status = new Label();
        /// <summary>
        /// Set by RefreshValues when the game is running and the club's address resolves; Add and
        /// SaveIndices refuse to write while it is false.
        /// </summary>
        private bool found;
        private List<Investment> investments = new List<Investment>();
        /// <summary>
        /// Index values as last read from the game; they set each deposit's displayed value and are
        /// passed unchanged to SaveInvestmentIndices together with the edited ones.
        /// </summary>
        private int[] shownIndices = new int[Tables.InvestmentPartners.Length];
        private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

        internal InvestmentsView(ProcessMemory memory, A3Game game) : base(memory)
        {
            this.game = game;
            Size = new Size(614, 389);
            Font = new Font("Microsoft Sans Serif", 8.25f);
            partner.Items.AddRange(Tables.InvestmentPartners);
            BuildLayout();
            A3Theme.Apply(this);
        }

        protected override string GameDisplayName { get { return "Anstoss-3"; } }
        internal ClubKey Club { get; set; }

        private void BuildLayout()
        {
            list.SetBounds(8, 8, 598, 122);
            list.View = System.Windows.Forms.View.Details;
            list.FullRowSelect = true;
            list.HideSelection = false;
            list.MultiSelect = false;
            list.Columns.Add("Anlagepartner", 230);
            list.Columns.Add("Eingezahlt (DM)", 120, HorizontalAlignment.Right);
            list.Columns.Add("Wert (DM)", 120, HorizontalAlignment.Right);
            list.Columns.Add("Gewinn (DM)", 104, HorizontalAlignment.Right);
            list.SelectedIndexChanged += (s, e) => ShowSelected();
            Controls.Add(list);

            // One form for a new deposit and for correcting an existing one; an existing
            // deposit's partner cannot change, so it is locked and only the value applies.
            GroupBox form = new GroupBox { Text = "Anlage", Bounds = new Rectangle(8, 136, 598, 86) };
            form.Controls.Add(new Label { Text = "Anlagepartner", Bounds = new Rectangle(12, 25, 110, 18) });
            partner.SetBounds(126, 22, 220, 21);
            form.Controls.Add(new Label { Text = "Betrag (DM)", Bounds = new Rectangle(12, 55, 110, 18) });
            amount.SetBounds(126, 52, 140, 21);
            setValue.SetBounds(474, 20, 112, 25);
            setValue.Click += (s, e) => SetValue();
            add.SetBounds(474, 50, 112, 25);
            add.Click += (s, e) => Add();
            form.Controls.AddRange(new Control[] { partner, amount, setValue, add });
            Controls.Add(form);

            GroupBox indexGroup = new GroupBox
            {
                Text = "Kursindex der Anlagepartner (für alle Vereine)",
                Bounds = new Rectangle(8, 228, 598, 98),
            };
            for (int i = 0; i < indices.Length; i++)
            {
                // Each partner gets a 116-pixel column, so partner 2 starts at x = 12 + 2 × 116 =
                // 236.
                int x = 12 + i * 116;
                string raw = Tables.InvestmentPartners[i];
                // The label keeps only the text before the first " (" when that text is not empty;
                // UseMnemonic is off so an '&' in a name shows literally.
                int open = raw.IndexOf(" (", StringComparison.Ordinal);
                indexGroup.Controls.Add(new Label
                {
                    Text = open > 0 ? raw.Substring(0, open) : raw,
                    Bounds = new Rectangle(x, 22, 112, 30),
                    UseMnemonic = false,
                });
                indices[i].SetBounds(x, 54, 100, 21);
                indexGroup.Controls.Add(indices[i]);
            }
            Controls.Add(indexGroup);

            saveIndices.SetBounds(8, 332, 110, 25);
            saveIndices.Click += (s, e) => SaveIndices();
            reload.SetBounds(124, 332, 110, 25);
            reload.Click += (s, e) => RefreshValues();
            status.SetBounds(240, 336, 366, 20);
            Controls.Add(saveIndices);
            Controls.Add(reload);
            Controls.Add(status);
        }

        internal void RefreshValues()
        {
            // The selected slot is captured before the list is cleared so the same deposit can be
            // selected again after the reload.
            int? slot = Selected()?.Slot;
            bool running = IsGameRunning(true);
            found = running && game.ClubAddress(Club).HasValue;
            investments = found ? game.ReadInvestments(Club) : new List<Investment>();
            shownIndices = found ? game.ReadInvestmentIndices() : new int[Tables.InvestmentPartners.Length];

            add.Enabled = saveIndices.Enabled = found;

            list.BeginUpdate();
            try
            {
                list.Items.Clear();
                foreach (Investment investment in investments)
                {
                    // The current value comes from the partner's current index; a partner outside
                    // the table gets index 0 from Index.
                    long value = investment.ValueAt(Index(investment.Partner));
                    ListViewItem item = list.Items.Add(new ListViewItem(new[]
                    {
                        investment.Partner < Tables.InvestmentPartners.Length
                            ? Tables.InvestmentPartners[investment.Partner]
                            : string.Format("Partner {0}", investment.Partner),
                        investment.Paid.ToString("N0", German),
                        value.ToString("N0", German),
                        (value - investment.Paid).ToString("N0", German),
                    }));
                    item.Tag = investment;
                    // Selection is restored by slot, not by object, because every reload creates
                    // new Investment objects; with no previous selection the null slot matches no
                    // row.
                    item.Selected = investment.Slot == slot;
                }
            }
            finally
            {
                list.EndUpdate();
            }

            for (int i = 0; i < indices.Length; i++)
            {
                // Values read from the game are clamped into the control's 1 to 32767 range,
                // because assigning a value outside it would throw.
                indices[i].Value = Math.Max(indices[i].Minimum, Math.Min(indices[i].Maximum, shownIndices[i]));
            }

            ShowSelected();
            status.Text = found ? "" : "Kein Verein gefunden";
        }

        /// <summary>
        /// Returns 0 for a partner beyond the indices read, so a deposit with an unknown partner
        /// still gets a value.
        /// </summary>
        private int Index(int partner)
        {
            return partner < shownIndices.Length ? shownIndices[partner] : 0;
        }

        private Investment Selected()
        {
            return list.SelectedItems.Count > 0 ? list.SelectedItems[0].Tag as Investment : null;
        }

        /// <summary>
        /// With no row selected the form is in new-deposit mode: the partner box is unlocked and
        /// defaults to the first partner. With a row selected it shows that deposit's partner, or
        /// none if the partner is outside the table, and its current value, clamped to the amount
        /// range.
        /// </summary>
        private void ShowSelected()
        {
            Investment selected = Selected();
            setValue.Enabled = selected != null;
            partner.Enabled = selected == null;
            if (selected == null)
            {
                if (partner.SelectedIndex < 0) partner.SelectedIndex = 0;
                return;
            }
            partner.SelectedIndex = selected.Partner < partner.Items.Count ? selected.Partner : -1;
            amount.Value = Math.Max(amount.Minimum, Math.Min(amount.Maximum, selected.ValueAt(Index(selected.Partner))));
        }

        private void SetValue()
        {
            Investment investment = Selected();
            if (investment == null || !IsGameRunning(false)) return;
            Run(() => game.SetInvestmentValue(Club, investment, (long)amount.Value), "Wert gesetzt");
        }

        private void Add()
        {
            if (!found || partner.SelectedIndex < 0 || amount.Value <= 0 || !IsGameRunning(false)) return;
            int slot = -1;
            Run(() => slot = game.AddInvestment(Club, partner.SelectedIndex, (long)amount.Value), "Angelegt");
            // AddInvestment returns a negative slot when nothing was added; the status is only
            // replaced when Run succeeded, because after an exception the status already holds the
            // error text.
            if (slot < 0 && status.Text == "Angelegt") status.Text = "Alle sechs Anlageplätze sind belegt";
        }

        private void SaveIndices()
        {
            if (!found || !IsGameRunning(false)) return;
            // The edited indices are sent together with the values shown at the last reload.
            int[] edited = indices.Select(i => (int)i.Value).ToArray();
            Run(() => game.SaveInvestmentIndices(shownIndices, edited), "Indizes gesetzt");
        }

        /// <summary>
        /// Runs a write, and only if it does not throw, logs it and reloads. The done text is set
        /// after RefreshValues because the reload overwrites the status label. Any exception is
        /// logged and reported in the label instead of propagating to the button handler.
        /// </summary>
        private void Run(Action action, string done)
        {
            try
            {
                action();
                Logger.Debug(string.Format("Anlagen: {0} ({1})", done, Club));
                RefreshValues();
                status.Text = done;
            }
            catch (Exception error)
            {
                Logger.Error("Anlagen konnten nicht geändert werden", error);
                status.Text = "Fehler beim Speichern";
            }
        }
    }
}
