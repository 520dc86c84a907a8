/*
 * Shows and edits one manager's career record from the running game. RefreshValues reads the
 * career for the index in Manager, keeps it in shown and copies it into the inputs. Save clones
 * that snapshot, overwrites it with the input values and passes both the snapshot and the edited
 * copy to the game. Save only acts after a successful read: the button is disabled and Save
 * returns while shown is null.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using A3_Trainer.Controller;
using A3_Trainer.Model;
using AnstossTrainer.Shared;
using static A3_Trainer.Controller.A3Addresses;
using Drawing = System.Drawing;
namespace A3_Trainer.View {
sealed class CareerView : TrainerView {
private readonly A3Game game;
/// <summary>
/// Career as last read by RefreshValues, or null when no game was connected; Save edits a clone of
/// it and passes the original too.
/// </summary>
ManagerCareer shown;
/// <summary>
/// The order fixes the index meaning in games and wins: index 0 is the league, whose inputs go up
/// to int.MaxValue, while the others stop at short.MaxValue.
/// </summary>
static readonly string[] Competitions = new string[] { "Liga", "Pokal", "Europapokal", "Länderspiele" };
readonly NumericUpDown[] titles = CareerTitles.Select(_ => Count(short.MaxValue)).ToArray();
readonly NumericUpDown years = Count(short.MaxValue), dismissed = Count(short.MaxValue), resigned = Count(short.MaxValue);
readonly Label stations = new Label();
readonly NumericUpDown[] games = Competitions.Select((_, i) => Count(i == 0 ? int.MaxValue : short.MaxValue)).ToArray();
readonly NumericUpDown[] wins = Competitions.Select((_, i) => Count(i == 0 ? int.MaxValue : short.MaxValue)).ToArray();
readonly Button save = new Button { Text = "Speichern" };
readonly Button reload = new Button { Text = "Neu laden" };
readonly Label status = new Label();

internal int Manager { get; set; } = 1;

internal
CareerView(ProcessMemory memory, A3Game game) : base(memory) {
    this.game = game;
    Size = new Drawing::Size(614, 389);
    Font = new Drawing::Font("Microsoft Sans Serif", 8.25f);
    BuildLayout();
    A3Theme.Apply(this);
}
protected override string GameDisplayName => "Anstoss-3";


void BuildLayout() {
    GroupBox titles = new GroupBox {
        Text = "Titel und Ehrungen",
        Bounds = new Drawing::Rectangle(8, 6, 598, 206)
    };
    for (int i = 0; i < this.titles.Length; i++) {
        // The first eight titles fill the left column and the rest the right one; e.g. i = 9 lands
        // at x 306 with top 20 + 1 * 23 = 43.
        int column = i < 8 ? 12 : 306;
        int top = 20 + (i % 8) * 23;
        titles.Controls.Add(new Label { Text = CareerTitles[i].Value, Bounds = new Drawing::Rectangle(column, top + 3, 170, 18) });
        this.titles[i].SetBounds(column + 176, top, 60, 21);
        titles.Controls.Add(this.titles[i]);
    }
    Controls.Add(titles);

    GroupBox career = new GroupBox(){ Text = "Laufbahn", Bounds = new Drawing::Rectangle(8, 216, 260, 124) };
    int row = 20;
    // Each call places one caption and input, then moves row down 25, so the four rows sit at 20,
    // 45, 70 and 95.
    void Row(string caption, Control input) { career.Controls.Add(new Label { Text = caption, Bounds = new Drawing::Rectangle(12, row + 3, 120, 18) }); input.SetBounds(140, row, 80, 21); career.Controls.Add(input); row += 25; }
    Row("Managerjahre", years); Row("Entlassen", dismissed); Row("Selbst gegangen", resigned); Row("Stationen", stations);
    Controls.Add(career);

    GroupBox tallies = new GroupBox { Text = "Spiele als Trainer", Bounds = new Drawing::Rectangle(276, 216, 330, 124) };
    tallies.Controls.Add(new Label { Text = "Spiele", Bounds = new Drawing::Rectangle(130, 16, 80, 16) });
    tallies.Controls.Add(new Label { Text = "Siege", Bounds = new Drawing::Rectangle(220, 16, 80, 16) });
    for (int i = 0; i < Competitions.Length; i++) {
        int top = 34 + i * 22;
        tallies.Controls.Add(new Label { Text = Competitions[i], Bounds = new Drawing::Rectangle(12, top + 3, 110, 18) });
        games[i].SetBounds(130, top, 80, 21);
        wins[i].SetBounds(220, top, 80, 21);
        tallies.Controls.AddRange(new Control[] { games[i], wins[i] });
    }
    Controls.Add(tallies);

    save.SetBounds(8, 350, 110, 25);
    save.Click += (s, e) => Save();
    reload.SetBounds(124, 350, 110, 25);
    reload.Click += (s, e) => RefreshValues();
    status.SetBounds(240, 354, 366, 20);
    Controls.AddRange(new Control[] { save, reload, status });
}
internal void RefreshValues() {
    shown = IsGameRunning(true) ? game.ReadCareer(Manager) : null;
    save.Enabled = shown != null;
    // Without a career every input is cleared, and saving stays disabled so no stale snapshot can
    // be written back.
    if (shown == null) { ClearAllFields(this, null); stations.Text = ""; status.Text = "Kein Spiel verbunden"; return; }
    // Values pass through SetValue, so a value outside an input's range is shown clamped and is
    // written back clamped if saved.
    for (int i = 0; i < titles.Length; i++) SetValue(titles[i], shown.Titles[i]);
    SetValue(years, shown.Years); SetValue(dismissed, shown.Dismissed); SetValue(resigned, shown.Resigned);
    stations.Text = shown.Stations.ToString();
    for (int i = 0; i < Competitions.Length; i++) { SetValue(games[i], shown.Games[i]); SetValue(wins[i], shown.Wins[i]); }
    status.Text = "";
}
void Save() {
    if (shown == null || !IsGameRunning(false)) return;
    ManagerCareer edited = shown.Clone();
    edited.Titles = titles.Select(t => (int)t.Value).ToArray();
    edited.Years = (int)years.Value; edited.Dismissed = (int)dismissed.Value; edited.Resigned = (int)resigned.Value;
    edited.Games = games.Select(g => (int)g.Value).ToArray();
    edited.Wins = wins.Select(w => (int)w.Value).ToArray();
    // Rejects the edit before anything is written if any competition has more wins than games,
    // e.g. 5 wins in 3 cup games.
    if (edited.Wins.Where((w, i) => w > edited.Games[i]).Any()) { status.Text = "Mehr Siege als Spiele"; return; }
    try {
        game.SaveCareer(shown, edited);
        Logger.Debug(string.Format("Karriere von Manager {0} gespeichert", Manager));
        // The reread shows the written values and clears status, which is why the success text is
        // set after it.
        RefreshValues();
        status.Text = "Gespeichert";
    } catch (Exception exception) {
        Logger.Error("Karriere konnte nicht gespeichert werden", exception);
        status.Text = "Fehler beim Speichern";
    } }
static NumericUpDown Count(int maximum) => new NumericUpDown { Minimum = 0, Maximum = maximum, ThousandsSeparator = true };
/// <summary>
/// Clamps into the input's range because NumericUpDown throws when Value is outside
/// Minimum..Maximum; e.g. -5 shows 0, and 40000 in a cup box shows 32767.
/// </summary>
static void SetValue(NumericUpDown input, int value) => input.Value = Math.Max(input.Minimum, Math.Min(input.Maximum, value));
}}
