/*
 * Edits one club's money matters and the game-wide interest rates. The finances cover the club's
 * credit line, a summary of its loans with a button to forgive them, and a stock-market listing
 * with a share count and an issue price. RefreshValues reads ClubFinances for Club and, only when
 * a club is found, the InterestRates. Save, Forgive and GoPublic all need that snapshot and go
 * through Run. Run performs the write, logs the result, reloads and shows the message. Save edits
 * clones, so the snapshots read earlier are passed alongside as the old state.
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
    /// „Finanzen“: the club's overdraft and loans, the interest rates of the game and the way to
    /// the stock market.
    /// </summary>
    internal sealed class FinancesView : TrainerView
    {
        private readonly A3Game game;
        private ClubFinances shown;
        /// <summary>
        /// The rates as last read; they stay null whenever `shown` is null.
        /// </summary>
        private InterestRates shownRates;

        /// <summary>
        /// The cap stays below int.MaxValue, so Save's cast to int fits; the arrows step by
        /// 100,000.
        /// </summary>
        private readonly NumericUpDown overdraft = new NumericUpDown { Maximum = 2147400000, Increment = 100000, ThousandsSeparator = true };
        private readonly Label loans = new Label();
        private readonly Button forgive = new Button { Text = "Kredite erlassen" };
        private readonly NumericUpDown[] rates = new NumericUpDown[5];
        private static readonly string[] RateNames = { "Habenzins", "Sparzins", "Überziehungszins", "Kreditzins", "Festgeldzins" };
        private readonly Label listed = new Label();
        /// <summary>
        /// The share count and the issue price keep their defaults of 100,000 and 10 between
        /// reloads, because clearing skips them.
        /// </summary>
        private readonly NumericUpDown shares = new NumericUpDown { Minimum = 1, Maximum = int.MaxValue, Value = 100000, ThousandsSeparator = true };
        private readonly NumericUpDown price = new NumericUpDown { Minimum = 0.01m, Maximum = 100000, DecimalPlaces = 2, Value = 10 };
        private readonly Button goPublic = new Button { Text = "An die Börse" };
        private readonly Button save = new Button { Text = "Speichern" };
        private readonly Button reload = new Button { Text = "Neu laden" };
        private readonly Label status = new Label();

        internal ClubKey Club { get; set; }

        internal FinancesView(ProcessMemory memory, A3Game game) : base(memory)
        {
            this.game = game;
            Size = new Size(614, 389);
            Font = new Font("Microsoft Sans Serif", 8.25f);
            // The rate boxes span the short range, so Save's int casts always fit.
            for (int i = 0; i < rates.Length; i++) rates[i] = new NumericUpDown { Minimum = short.MinValue, Maximum = short.MaxValue };
            BuildLayout();
            A3Theme.Apply(this);
        }

        protected override string GameDisplayName { get { return "Anstoss-3"; } }

        private void BuildLayout()
        {
            var bank = new GroupBox { Text = "Bank", Bounds = new Rectangle(8, 6, 598, 75) };
            var y = 22;

            // The local function moves the shared y down 27 pixels per row, so y is set back to 22
            // before each group.
            void Add(GroupBox group, string caption, Control input, int width)
            {
                group.Controls.Add(new Label { Text = caption, Bounds = new Rectangle(12, y + 3, 170, 18) });
                input.SetBounds(190, y, width, 21);
                group.Controls.Add(input);
                y += 27;
            }

            Add(bank, "Kreditrahmen (DM)", overdraft, 120);
            Add(bank, "Laufende Kredite", loans, 220);
            // The forgive button at y = 46 lines up with the loans row, the second row at y = 49.
            forgive.SetBounds(440, 46, 140, 23); forgive.Click += delegate { Forgive(); };
            bank.Controls.Add(forgive);
            Controls.Add(bank);
            // The rates are the same for every club.
            var interest = new GroupBox { Text = "Zinssätze (für alle Vereine)", Bounds = new Rectangle(8, 86, 598, 156) };
            y = 22;
            for (int i = 0; i < rates.Length; i++) Add(interest, RateNames[i], rates[i], 80);
            Controls.Add(interest);
            var market = new GroupBox { Text = "Börse", Bounds = new Rectangle(8, 246, 598, 80) };
            y = 22;
            Add(market, "Aktien", shares, 120);
            Add(market, "Ausgabekurs", price, 80);
            listed.SetBounds(330, 22, 250, 18); market.Controls.Add(listed);
            goPublic.SetBounds(440, 46, 140, 23); goPublic.Click += delegate { GoPublic(); };
            market.Controls.Add(goPublic);
            Controls.Add(market);
            save.SetBounds(8, 332, 110, 25); save.Click += delegate { Save(); };
            reload.SetBounds(124, 332, 110, 25); reload.Click += delegate { RefreshValues(); };
            status.SetBounds(240, 336, 366, 20);
            Controls.AddRange(new Control[] { save, reload, status });
        }

        internal void RefreshValues()
        {
            shown = IsGameRunning() ? game.ReadFinances(Club) : null;
            // Rates are read only when a club is found, so Save never sees a null shownRates
            // alongside a non-null `shown`.
            shownRates = shown != null ? game.ReadRates() : null;
            // All three buttons follow whether a club was found; forgive and listing are then
            // narrowed further below.
            save.Enabled = forgive.Enabled = goPublic.Enabled = shown != null;
            if (shown == null)
            {
                // The share and price boxes are excluded, so a planned listing survives a failed
                // reload.
                ClearAllFields(this, new[] { shares, price });
                loans.Text = listed.Text = "";
                status.Text = "Kein Verein gefunden";
                return;
            }
            // An overdraft above the box's cap is shown as the cap.
            overdraft.Value = Math.Min(shown.Overdraft, overdraft.Maximum);
            // For example, two loans totalling 150000 show as "2 über 150.000 DM" under a German
            // culture, since N0 uses the current culture's grouping.
            loans.Text = shown.LoanCount + " über " + shown.LoanTotal.ToString("N0") + " DM";
            // Forgiving loans is offered only when there is at least one loan.
            forgive.Enabled = shown.LoanCount > 0;
            int[] values = { shownRates.Interest, shownRates.Savings, shownRates.Overdraft, shownRates.Loan, shownRates.Deposit };
            for (int i = 0; i < rates.Length; i++) rates[i].Value = values[i];
            listed.Text = shown.IsPublic ? "Der Verein ist an der Börse." : "Der Verein ist nicht an der Börse.";
            // A club that is already listed cannot be listed again.
            goPublic.Enabled = !shown.IsPublic;
            status.Text = "";
        }

        private void Save()
        {
            if (shown == null || !IsGameRunning(false)) return;
            var data = shown.Clone();
            data.Overdraft = (int)overdraft.Value;
            var newRates = shownRates.Clone();
            newRates.Interest = (int)rates[0].Value;
            newRates.Savings = (int)rates[1].Value;
            newRates.Overdraft = (int)rates[2].Value;
            newRates.Loan = (int)rates[3].Value;
            newRates.Deposit = (int)rates[4].Value;
            // Both writes share one delegate, so if SaveFinances throws, the rates are not written
            // and Run reports the failure.
            Run("Finanzen", delegate
            {
                game.SaveFinances(shown, data);
                game.SaveRates(shownRates, newRates);
                return "Gespeichert";
            });
        }

        private void Forgive()
        {
            if (shown == null || !IsGameRunning(false)) return;
            // ForgiveLoans returns the credited amount, which becomes the status message.
            Run("Kredite", delegate { return game.ForgiveLoans(Club).ToString("N0") + " DM gutgeschrieben"; });
        }

        private void GoPublic()
        {
            if (shown == null || !IsGameRunning(false)) return;
            Run("Börsengang", delegate
            {
                // A false result from MakePublic still goes through Run's reload and shows the
                // "not possible" message instead of an error. The price box's decimal value is
                // passed as a float.
                return game.MakePublic(Club, (int)shares.Value, (float)price.Value)
                    ? "Der Verein ist jetzt an der Börse" : "Börsengang nicht möglich";
            });
        }

        /// <summary>Runs a write, reloads and shows its message; errors are logged and shown.</summary>
        private void Run(string what, Func<string> write)
        {
            try
            {
                // The write happens first; the status is set only after RefreshValues, because a
                // reload clears it.
                string message = write();
                Logger.Debug(what + ": " + message);
                RefreshValues();
                status.Text = message;
            }
            catch (Exception ex)
            {
                Logger.Error(what + " konnte nicht gespeichert werden", ex);
                // The status shows the same message for any failed write; the details go only to
                // the log.
                status.Text = "Fehler beim Speichern";
            }
        }
    }
}
