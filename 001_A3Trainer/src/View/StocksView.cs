/*
 * Shows one manager's stock depot in the running Anstoss-3 game and lets the user edit, add or
 * remove positions and change a stock's current price. RefreshValues reads the stock quotes and
 * depot positions through A3Game. It fills the stock picker and the depot list, and list rows are
 * matched to quotes by stock index. Selecting a row fills the position form; choosing a stock
 * loads its price and shows what share of that stock's issued shares the entered amount is. Every
 * successful write reloads from the game so the list always shows what was written.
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
    internal sealed class StocksView : TrainerView
    {
        private readonly A3Game game;
        private readonly ListView depot = new ListView();
        private readonly ComboBox stock = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly NumericUpDown shares = new NumericUpDown { Minimum = 0, Maximum = 2147483647, ThousandsSeparator = true };
        private readonly NumericUpDown purchasePrice = Price();
        private readonly NumericUpDown price = Price();
        private readonly Label stake = new Label();
        private readonly Button apply = new Button { Text = "Übernehmen" };
        private readonly Button add = new Button { Text = "Neu ins Depot" };
        private readonly Button remove = new Button { Text = "Entfernen" };
        private readonly Button setPrice = new Button { Text = "Kurs setzen" };
        private readonly Button reload = new Button { Text = "Neu laden" };
        private readonly Label status = new Label();
        private List<StockQuote> stocks = new List<StockQuote>();
        private List<DepotPosition> positions = new List<DepotPosition>();

        /// <summary>
        /// The manager whose depot is read and written; it defaults to 1 and is read again on each
        /// refresh and write.
        /// </summary>
        internal int Manager { get; set; } = 1;
        private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

        internal StocksView(ProcessMemory memory, A3Game game) : base(memory)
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
            depot.SetBounds(8, 8, 598, 170);
            depot.View = System.Windows.Forms.View.Details;
            depot.FullRowSelect = true;
            depot.HideSelection = false;
            depot.MultiSelect = false;
            depot.Columns.Add("Aktie", 200);
            depot.Columns.Add("Anzahl", 90, HorizontalAlignment.Right);
            depot.Columns.Add("Kaufkurs", 90, HorizontalAlignment.Right);
            depot.Columns.Add("Kurs", 90, HorizontalAlignment.Right);
            depot.Columns.Add("Wert (DM)", 104, HorizontalAlignment.Right);
            depot.SelectedIndexChanged += (s, e) => ShowSelected();
            Controls.Add(depot);

            GroupBox position = new GroupBox { Text = "Position", Bounds = new Rectangle(8, 184, 598, 150) };
            int y = 22;
            AddRow(position, "Aktie", stock, 220, ref y);
            AddRow(position, "Anzahl", shares, 120, ref y);
            AddRow(position, "Kaufkurs (DM)", purchasePrice, 120, ref y);
            AddRow(position, "Aktueller Kurs (DM)", price, 120, ref y);
            stake.SetBounds(254, 55, 200, 18);
            setPrice.SetBounds(254, 110, 110, 25);
            apply.SetBounds(474, 20, 112, 25);
            add.SetBounds(474, 50, 112, 25);
            remove.SetBounds(474, 80, 112, 25);
            position.Controls.AddRange(new Control[] { stake, setPrice, apply, add, remove });
            Controls.Add(position);

            stock.SelectedIndexChanged += (s, e) => ShowStock();
            shares.ValueChanged += (s, e) => ShowStake();
            apply.Click += (s, e) => Save(Selected()?.Slot);
            add.Click += (s, e) => Save(-1);
            remove.Click += (s, e) => Remove();
            setPrice.Click += (s, e) => SetPrice();

            reload.SetBounds(8, 342, 110, 25);
            reload.Click += (s, e) => RefreshValues();
            status.SetBounds(124, 346, 482, 20);
            Controls.Add(reload);
            Controls.Add(status);
        }

        /// <summary>
        /// Places a caption and its input side by side and moves y down 30 pixels, so four calls
        /// starting at 22 put the rows at 22, 52, 82 and 112.
        /// </summary>
        private static void AddRow(GroupBox group, string caption, Control input, int width, ref int y)
        {
            group.Controls.Add(new Label { Text = caption, Bounds = new Rectangle(12, y + 3, 110, 18) });
            input.SetBounds(126, y, width, 21);
            group.Controls.Add(input);
            y += 30;
        }

        internal void RefreshValues()
        {
            int? slot = Selected()?.Slot;
            bool running = IsGameRunning(true);
            // When no game is connected both lists are emptied, so the picker and the depot are
            // cleared instead of showing stale data.
            stocks = running ? game.ReadStocks() : new List<StockQuote>();
            positions = running ? game.ReadDepot(Manager) : new List<DepotPosition>();

            stock.Items.Clear();
            // Sorting on !Club.HasValue puts stocks that belong to a club first, because false
            // sorts before true; each group is then ordered by name.
            stock.Items.AddRange(stocks.OrderBy(s => !s.Club.HasValue).ThenBy(s => s.Name, StringComparer.CurrentCulture).Cast<object>().ToArray());

            depot.BeginUpdate();
            try
            {
                depot.Items.Clear();
                foreach (DepotPosition position in positions.OrderBy(p => p.Slot))
                {
                    // A position whose stock index has no quote is still listed, as "Aktie n" with
                    // empty price and value cells.
                    StockQuote quote = Quote(position.Stock);
                    ListViewItem item = depot.Items.Add(new ListViewItem(new[]
                    {
                        quote?.Name ?? string.Format("Aktie {0}", position.Stock),
                        position.Shares.ToString("N0", German),
                        position.PurchasePrice.ToString("N2", German),
                        quote != null ? quote.Price.ToString("N2", German) : "",
                        quote != null ? ((decimal)quote.Price * position.Shares).ToString("N0", German) : "",
                    }));
                    item.Tag = position;
                    item.Selected = position.Slot == slot;
                }
            }
            finally
            {
                depot.EndUpdate();
            }

            // Adding and setting prices need a stock to pick, so both stay disabled when no market
            // was read.
            add.Enabled = setPrice.Enabled = stocks.Count > 0;
            ShowSelected();
            status.Text = !running ? "Kein Spiel verbunden"
                : stocks.Count == 0 ? "Kein Aktienmarkt gefunden"
                : string.Format("{0} von {1} Depotplätzen belegt", positions.Count, 50);
        }

        /// <summary>
        /// Looks up a quote by its index field rather than by list position; the result is null if
        /// no stock has that index.
        /// </summary>
        private StockQuote Quote(int index)
        {
            return stocks.FirstOrDefault(s => s.Index == index);
        }

        private DepotPosition Selected()
        {
            return depot.SelectedItems.Count > 0 ? (DepotPosition)depot.SelectedItems[0].Tag : null;
        }

        /// <summary>
        /// Without a selection only Übernehmen and Entfernen are disabled and the form keeps its
        /// values, so they can be reused for a new position. Setting SelectedItem raises the
        /// picker's change event, which loads the stock's current price and recomputes the stake.
        /// </summary>
        private void ShowSelected()
        {
            DepotPosition position = Selected();
            apply.Enabled = remove.Enabled = position != null;
            if (position == null) return;
            stock.SelectedItem = Quote(position.Stock);
            SetValue(shares, position.Shares);
            SetValue(purchasePrice, (decimal)position.PurchasePrice);
        }

        private void ShowStock()
        {
            StockQuote quote = stock.SelectedItem as StockQuote;
            if (quote != null) SetValue(price, (decimal)quote.Price);
            ShowStake();
        }

        private void ShowStake()
        {
            StockQuote quote = stock.SelectedItem as StockQuote;
            // The stake is the entered shares as a percentage of the stock's issued shares, e.g.
            // 500 of 20000 gives 2,50 %; a stock with zero shares shows nothing, which avoids
            // dividing by zero.
            stake.Text = quote != null && quote.Shares > 0
                ? (shares.Value * 100 / quote.Shares).ToString("N2", German) + " % der Aktien"
                : "";
        }

        // slot is the occupied place to replace, or -1 for the first free one.
        private void Save(int? slot)
        {
            // Übernehmen passes null when no row is selected, which forces quote to null and makes
            // Save do nothing.
            StockQuote quote = slot == null ? null : stock.SelectedItem as StockQuote;
            if (quote == null || !IsGameRunning(false)) return;
            DepotPosition position = new DepotPosition { Slot = slot.Value, Stock = quote.Index, Shares = (int)shares.Value, PurchasePrice = (float)purchasePrice.Value };
            try
            {
                // SavePosition returns the slot actually written, or a negative number when no
                // free place was found.
                int saved = game.SavePosition(Manager, position);
                if (saved < 0)
                {
                    status.Text = "Das Depot ist voll";
                    return;
                }
                Logger.Debug(string.Format("Depotplatz {0} von Manager {1}: {2} × {3}", saved, Manager, position.Shares, quote.Name));
                // Reselect reloads and then selects the written slot, which is how a newly added
                // position becomes the selected row.
                Reselect(saved);
                status.Text = "Gespeichert";
            }
            catch (Exception error)
            {
                Logger.Error("Depot konnte nicht gespeichert werden", error);
                status.Text = "Fehler beim Speichern";
            }
        }

        private void Remove()
        {
            DepotPosition position = Selected();
            if (position == null || !IsGameRunning(false)) return;
            try
            {
                game.RemovePosition(Manager, position.Slot);
                RefreshValues();
                status.Text = "Entfernt";
            }
            catch (Exception error)
            {
                Logger.Error("Depotplatz konnte nicht geleert werden", error);
                status.Text = "Fehler beim Entfernen";
            }
        }

        private void SetPrice()
        {
            StockQuote quote = stock.SelectedItem as StockQuote;
            if (quote == null || !IsGameRunning(false)) return;
            // The index is kept because RefreshValues rebuilds the picker with new quote objects;
            // the stock is then selected again by looking it up by index in the reloaded list.
            int index = quote.Index;
            try
            {
                game.SetStockPrice(index, (float)price.Value);
                RefreshValues();
                stock.SelectedItem = Quote(index);
                status.Text = "Kurs gesetzt";
            }
            catch (Exception error)
            {
                Logger.Error("Kurs konnte nicht gesetzt werden", error);
                status.Text = "Fehler beim Setzen des Kurses";
            }
        }

        private void Reselect(int slot)
        {
            RefreshValues();
            ListViewItem item = depot.Items.Cast<ListViewItem>().FirstOrDefault(i => ((DepotPosition)i.Tag).Slot == slot);
            if (item != null) item.Selected = true;
        }

        /// <summary>
        /// Both price inputs share these bounds: two decimal places and values from 0 to 1000000.
        /// </summary>
        private static NumericUpDown Price()
        {
            return new NumericUpDown { Minimum = 0, Maximum = 1000000, DecimalPlaces = 2, ThousandsSeparator = true };
        }

        /// <summary>
        /// The value is rounded to the input's decimal places before clamping, so a share count of
        /// 12.6 becomes 13 and a price of 2000000 becomes 1000000. Assigning a value outside
        /// Minimum and Maximum would throw.
        /// </summary>
        private static void SetValue(NumericUpDown input, decimal value)
        {
            input.Value = Math.Max(input.Minimum, Math.Min(input.Maximum, Math.Round(value, input.DecimalPlaces)));
        }
    }
}
