/*
 * Builds the trainer's main window: a menu of pages and a content panel whose views all read and
 * write through one shared ProcessMemory and one game object. The current Page, manager number and
 * an optional other club decide what Show puts on screen. Menu actions go through Go, which passes
 * TrainerShell's Navigate a history key and a restorer that later puts back the manager and club
 * captured at that moment. OnGameAttached and OnGameLost switch between the chosen page and a
 * waiting label. A checked menu item together with a 250 ms timer keeps interview effects running
 * while a game process is present.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using AnstossTrainer.Shared;
using A3_Trainer.Controller;
using A3_Trainer.Model;
using A3_Trainer.View;

namespace A3_Trainer {
/// <summary>
/// A3-Trainer's own window and menu; the shared machinery comes from TrainerShell.
/// </summary>
sealed class MainWindow : TrainerShell {
    /// <summary>
    /// OpenHelp opens this address through StartProcess and also shows it in the message if that
    /// fails.
    /// </summary>
    internal const string HelpUrl = "https://syvoza.github.io/A3-Trainer/";
    /// <summary>
    /// Other and OtherClub are the pages whose history key and restorer also carry the chosen other
    /// club.
    /// </summary>
    enum Page { Squad, Opponent, Amateurs, Other, Club, OtherClub, Manager }

    private readonly MenuStrip menu = new MenuStrip();
    private readonly Panel content = new Panel { Dock = DockStyle.Fill };
    /// <summary>
    /// Shared by every view, the game object and the observer; a null memory.mProc.Process is
    /// treated everywhere here as no game attached.
    /// </summary>
    private readonly ProcessMemory memory = new ProcessMemory();
    private readonly ToolStripMenuItem opponentItem;
    private readonly A3Game game;
    private readonly PlayerView playerView;
    private readonly ClubView clubView;
    private readonly IdentityView identityView;
    private readonly StadiumView stadiumView;
    private readonly BoardView boardView;
    private readonly FinancesView financesView;
    private readonly InvestmentsView investmentsView;
    private readonly PagesView clubPages;
    private readonly ManagerView managerView;
    private readonly PersonView personView;
    private readonly StocksView stocksView;
    private readonly CareerView careerView;
    private readonly PagesView managerPages;
    private readonly HelpView helpView = new HelpView();
    private readonly ToolStripMenuItem interviewItem = new ToolStripMenuItem(
        "Interviews: Wirkung der Antworten zeigen") { CheckOnClick = true };
    private readonly InterviewEffects interviewEffects;
    /// <summary>
    /// A Windows Forms timer raises Tick on the UI thread, so TickMechanics can touch the views
    /// directly; it runs only while the interview item is checked.
    /// </summary>
    private readonly System.Windows.Forms.Timer mechanicsTimer =
        new System.Windows.Forms.Timer { Interval = 250 };
    private readonly Label waiting;
    private readonly ComboBox clubCountryBox = new ComboBox {
        DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly ComboBox clubClubBox = new ComboBox {
        DropDownStyle = ComboBoxStyle.DropDownList };
    private Page page = Page.Squad;
    /// <summary>
    /// Manager number 1 is used until OnGameAttached reads the active manager.
    /// </summary>
    private int manager = 1;
    private readonly ClubPicker clubPicker;
    /// <summary>
    /// Null until a club is picked; OtherOrOwn falls back to the own club in that case.
    /// </summary>
    private ClubKey? otherClub;
    private readonly ToolStripMenuItem managerMenu = new ToolStripMenuItem("Trainer");
    /// <summary>
    /// Kept as replaceable delegates, so OpenHelp and ShowAbout call through these fields and not
    /// Process.Start or ShowDialog directly.
    /// </summary>
    internal Action<string> StartProcess = delegate(string url) {
        System.Diagnostics.Process.Start(url); };
    internal Func<Form, DialogResult> ShowDialogBox;

    internal MainWindow() {
        this.Text = "A3-Trainer";
        this.ShowDialogBox = delegate(Form dialog) { return dialog.ShowDialog(this); };
        this.Font = new Font("Microsoft Sans Serif", 8.25f);
        this.AutoScaleMode = AutoScaleMode.Font;
        // With AutoScaleMode.Font, WinForms compares these design-time font measures with the
        // current font's and scales the form when they differ.
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.ClientSize = new Size(630, 447);
        this.BackColor = A3Theme.Panel;
        this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        var playerMenu = new ToolStripMenuItem("Spieler");
        playerMenu.DropDownItems.Add("Eigener Kader", null,
            delegate(object s, EventArgs e) { this.Go(Page.Squad); });
        this.opponentItem = new ToolStripMenuItem("Nächster Gegner", null,
            delegate(object s, EventArgs e) { this.Go(Page.Opponent); });
        playerMenu.DropDownItems.Add(this.opponentItem);
        playerMenu.DropDownItems.Add("Amateure", null,
            delegate(object s, EventArgs e) { this.Go(Page.Amateurs); });
        playerMenu.DropDownItems.Add("Anderer Verein", null,
            delegate(object s, EventArgs e) { this.Go(Page.Other); });
        var clubMenu = new ToolStripMenuItem("Verein");
        clubMenu.DropDownItems.Add("Eigener Verein", null,
            delegate(object s, EventArgs e) { this.Go(Page.Club); });
        clubMenu.DropDownItems.Add("Anderer Verein", null,
            delegate(object s, EventArgs e) { this.Go(Page.OtherClub); });
        this.managerMenu.DropDownItems.Add("Manager", null,
            delegate(object s, EventArgs e) { this.Go(Page.Manager); });
        this.managerMenu.DropDownOpening += delegate(object s, EventArgs e) { this.ListManagers(); };
        var mechanicsMenu = new ToolStripMenuItem("Spielmechaniken");
        mechanicsMenu.DropDownItems.Add(this.interviewItem);
        var helpMenu = new ToolStripMenuItem("?");
        helpMenu.DropDownItems.Add("Hilfe", null,
            delegate(object s, EventArgs e) { this.ShowHelp(); });
        helpMenu.DropDownItems.Add("Onlinehilfe", null,
            delegate(object s, EventArgs e) { this.OpenHelp(); });
        helpMenu.DropDownItems.Add("Über", null,
            delegate(object s, EventArgs e) { this.ShowAbout(); });
        this.menu.Items.AddRange(new ToolStripItem[] {
            clubMenu, playerMenu, this.managerMenu, mechanicsMenu, helpMenu });
        this.AddNavigationButtons(this.menu);
        A3Theme.ApplyMenu(this.menu);
        // The fill panel is added before the menu so the top-docked menu claims its strip first
        // and the panel fills only the remaining space.
        this.Controls.Add(this.content);
        this.Controls.Add(this.menu);
        this.MainMenuStrip = this.menu;
        // One LiveGameMemory instance fills several roles: the game, the transfer injector and the
        // interview effects all use it.
        var liveGame = new LiveGameMemory(this.memory);
        this.game = new A3Game(liveGame);
        this.playerView = new PlayerView(this.memory, this.game) {
            Transfers = new TransferInjector(liveGame, liveGame, null)
        };
        this.interviewEffects = new InterviewEffects(liveGame, liveGame);
        this.interviewItem.CheckedChanged += delegate(object s, EventArgs e) {
            this.SwitchInterviewEffects(this.interviewItem.Checked); };
        this.mechanicsTimer.Tick += delegate(object s, EventArgs e) { this.TickMechanics(); };
        this.Disposed += delegate(object s, EventArgs e) { this.mechanicsTimer.Dispose(); };
        this.playerView.ClubChosen += new Action<ClubKey>(this.OnClubChosen);
        this.clubView = new ClubView(this.memory, this.game);
        this.identityView = new IdentityView(this.memory, this.game);
        this.stadiumView = new StadiumView(this.memory, this.game);
        this.boardView = new BoardView(this.memory, this.game);
        this.financesView = new FinancesView(this.memory, this.game);
        this.investmentsView = new InvestmentsView(this.memory, this.game);
        this.clubPicker = new ClubPicker(this.clubCountryBox, this.clubClubBox);
        this.clubPicker.Picked += new Action<ClubKey>(this.OnClubPagePicked);
        // The club pages share clubPicker; a pick raises Picked, which goes to OnClubPagePicked.
        this.clubPages = new PagesView()
            .Add("Verein", this.clubView)
            .Add("Identität", this.identityView)
            .Add("Stadion", this.stadiumView)
            .Add("Finanzen", this.financesView)
            .Add("Anlagen", this.investmentsView)
            .Add("Präsidium", this.boardView)
            .AddClubChoice(this.clubPicker);
        this.managerView = new ManagerView(this.memory, this.game);
        this.personView = new PersonView(this.memory, this.game);
        this.stocksView = new StocksView(this.memory, this.game);
        this.careerView = new CareerView(this.memory, this.game);
        this.managerPages = new PagesView()
            .Add("Manager", this.managerView)
            .Add("Person", this.personView)
            .Add("Karriere", this.careerView)
            .Add("Aktien", this.stocksView);
        this.waiting = new Label {
            Text = "Warte auf Anstoss 3 …\n\nBitte das Spiel starten und einen Spielstand laden.\nUnterstützt wird Version 1.40.",
            TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Fill,
            BackColor = A3Theme.Panel, ForeColor = A3Theme.Text
        };
        // The observer gets this window, the memory and the game; InitShell gets its Observe
        // method along with the content panel.
        var observer = new A3Observer(this, this.memory, this.game);
        this.InitShell(this.content, observer.Observe);
        this.ShowWaiting();
    }

    /// <summary>
    /// Reads the active manager, shows the last chosen page again and records it so the navigation
    /// history starts from it.
    /// </summary>
    internal void OnGameAttached() {
        this.manager = this.game.ActiveManager();
        this.Show(this.page);
        this.RecordNavigation(this.HistoryKey(this.page), this.Restorer(this.page));
    }

    /// <summary>
    /// Stops player freezing and resets interview effects before falling back to the waiting label.
    /// </summary>
    internal void OnGameLost() {
        this.playerView.StopFreezing();
        this.interviewEffects.Reset();
        this.ShowWaiting();
    }

    /// <summary>
    /// Replaces the text of the waiting label, which is the text visible while no game is attached.
    /// </summary>
    internal void ShowStatus(string message) { this.waiting.Text = message; }

    private void Go(Page target) {
        this.Navigate(this.HistoryKey(target), this.Restorer(target));
    }

    /// <summary>
    /// Example: Squad for manager 2 gives "Squad/2". The Other pages add the club, and a null
    /// otherClub formats as empty, giving "Other/1/".
    /// </summary>
    private string HistoryKey(Page target) {
        return this.IsOther(target) ? string.Format("{0}/{1}/{2}",
            target, this.manager, this.otherClub) :
            string.Format("{0}/{1}", target, this.manager);
    }

    private bool IsOther(Page target) {
        return target == Page.Other || target == Page.OtherClub;
    }

    /// <summary>
    /// Captures the manager and club now, so a later restore shows the page as it was. The club is
    /// only put back for the Other pages, so returning to another page does not clear a club picked
    /// in the meantime.
    /// </summary>
    private Action Restorer(Page target) {
        int shownManager = this.manager;
        ClubKey? shownClub = this.otherClub;
        return delegate {
            this.manager = shownManager;
            if (this.IsOther(target)) this.otherClub = shownClub;
            this.Show(target);
        };
    }

    /// <summary>
    /// Every page needs the own club of the current manager; with no process or no club it shows
    /// the waiting label instead.
    /// </summary>
    private void Show(Page target) {
        this.page = target;
        ClubKey? club = this.memory.mProc.Process == null ? null :
            this.game.OwnClub(this.manager);
        if (club == null) { this.ShowWaiting(); return; }
        switch (target) {
            // The picker is filled with the own club preselected.
            case Page.Club: this.ShowClubPage(club.Value);
                this.clubPicker.Fill(this.game, this.game.ReadCountryNames(), club.Value); break;
            case Page.OtherClub:
                // Falls back to the own club when no other club is set or its address can no
                // longer be found.
                ClubKey selectedClub = this.OtherOrOwn(club.Value);
                this.ShowClubPage(selectedClub);
                this.clubPicker.Fill(this.game, this.game.ReadCountryNames(), selectedClub); break;
            case Page.Manager:
                this.ShowScreen(this.managerPages, string.Format(
                    "Manager (Spieler {0})", this.manager));
                // Each manager view is given the manager number before it refreshes, so it reads
                // that manager's data.
                this.managerView.Manager = this.manager;
                this.managerView.RefreshValues();
                this.personView.Manager = this.manager;
                this.personView.RefreshValues();
                this.careerView.Manager = this.manager;
                this.careerView.RefreshValues();
                this.stocksView.Manager = this.manager;
                this.stocksView.RefreshValues();
                break;
            case Page.Opponent:
                // The opponent can be null; the title says so and ShowClub still receives the
                // null.
                ClubKey? opponent = this.game.NextOpponent(club.Value);
                this.ShowScreen(this.playerView, opponent == null ? "Nächster Gegner (keiner geladen)" :
                    "Nächster Gegner: " + this.game.ClubName(opponent.Value));
                this.playerView.ShowClub(opponent); break;
            case Page.Amateurs:
                ClubKey? amateur = this.game.AmateurClub(club.Value);
                this.ShowScreen(this.playerView, amateur == null ? "Amateure (keine Amateurmannschaft)" :
                    "Amateure: " + this.game.ClubName(amateur.Value));
                this.playerView.ShowClub(amateur); break;
            case Page.Other:
                ClubKey other = this.OtherOrOwn(club.Value);
                this.ShowScreen(this.playerView, "Verein: " + this.game.ClubName(other));
                this.playerView.ShowClub(other); break;
            // The default branch covers Squad.
            default: this.ShowScreen(this.playerView, "Eigener Kader: " + this.game.ClubName(club.Value));
                this.playerView.ShowClub(club); break;
        }
    }

    /// <summary>
    /// Runs each time the dropdown opens: removes everything after the first Manager item, then
    /// lists managers only when there are at least two.
    /// </summary>
    private void ListManagers() {
        while (this.managerMenu.DropDownItems.Count > 1)
            this.managerMenu.DropDownItems.RemoveAt(1);           
        List<int> managers = this.memory.mProc.Process == null ?
            new List<int>() : this.game.Managers();
        if (managers.Count < 2) return;
        this.managerMenu.DropDownItems.Add(new ToolStripSeparator());
        // Each loop iteration gets its own index variable, so each click handler keeps its own
        // manager number.
        foreach (int index in managers) {
            ClubInfo info = this.game.ReadClubInfo(index);
            string owner = info == null ? "" : ": " +
                (info.ManagerFirstName + " " + info.ManagerLastName).Trim() +
                " (" + info.Name + ")";
            this.managerMenu.DropDownItems.Add(new ToolStripMenuItem(
                string.Format("Spieler {0}{1}", index, owner), null,
                delegate(object s, EventArgs e) {
                    this.manager = index;
                    // Choosing a manager stays on the Club or Squad page; from any other page it
                    // switches to the Manager page.
                    this.Go(this.page == Page.Club || this.page == Page.Squad ?
                        this.page : Page.Manager);
                }) { Checked = index == this.manager });
        }
    }

    /// <summary>
    /// The other club is used only while its address can still be found in the game.
    /// </summary>
    private ClubKey OtherOrOwn(ClubKey own) {
        return this.otherClub != null && this.game.ClubAddress(this.otherClub.Value) != null ?
            this.otherClub.Value : own;
    }

    /// <summary>
    /// Each of the six club views is given the club before it refreshes.
    /// </summary>
    private void ShowClubPage(ClubKey club) {
        this.ShowScreen(this.clubPages, "Verein: " + this.game.ClubName(club));
        this.clubView.Club = club;
        this.clubView.RefreshValues();
        this.identityView.Club = club;
        this.identityView.RefreshValues();
        this.stadiumView.Club = club;
        this.stadiumView.RefreshValues();
        this.financesView.Club = club;
        this.financesView.RefreshValues();
        this.investmentsView.Club = club;
        this.investmentsView.RefreshValues();
        this.boardView.Club = club;
        this.boardView.RefreshValues();
    }

    /// <summary>
    /// Sets the page and club itself and records history afterwards instead of calling Go, because
    /// the club page is already showing the picker's choice.
    /// </summary>
    private void OnClubPagePicked(ClubKey club) {
        this.page = Page.OtherClub;
        this.otherClub = club;
        this.ShowClubPage(club);
        this.RecordNavigation(this.HistoryKey(Page.OtherClub), this.Restorer(Page.OtherClub));
    }

    /// <summary>
    /// Same pattern for a club chosen from the player view: state first, then the screen, then a
    /// history entry.
    /// </summary>
    private void OnClubChosen(ClubKey club) {
        this.page = Page.Other;
        this.otherClub = club;
        this.ShowScreen(this.playerView, "Verein: " + this.game.ClubName(club));
        this.RecordNavigation(this.HistoryKey(Page.Other), this.Restorer(Page.Other));
    }

    private void ShowWaiting() { this.ShowPlaceholder(this.waiting, null); }

    /// <summary>
    /// A failure is logged and the address is shown so it can be opened by hand.
    /// </summary>
    private void OpenHelp() {
        try { this.StartProcess(HelpUrl); }
        catch (Exception error) {
            Logger.Error("Onlinehilfe konnte nicht geöffnet werden", error);
            MessageBox.Show(this, "Die Onlinehilfe konnte nicht geöffnet werden:\n" +
                HelpUrl, "Hilfe", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    /// <summary>
    /// The help content is loaded only when first shown, under the fixed history key "Help".
    /// </summary>
    private void ShowHelp() {
        this.Navigate("Help", delegate {
            this.helpView.EnsureHelpLoaded();
            this.ShowScreen(this.helpView, "Hilfe");
        });
    }

    /// <summary>
    /// With a process present the effects follow the checkbox. Without one they are only reset when
    /// switched off. Either way the timer follows the checkbox.
    /// </summary>
    private void SwitchInterviewEffects(bool on) {
        if (this.memory.mProc.Process != null) this.interviewEffects.SetEnabled(on);
        else if (!on) this.interviewEffects.Reset();
        this.mechanicsTimer.Enabled = on;
    }

    /// <summary>
    /// Nothing happens while no process is present. The effects are switched back on if they were
    /// reset, for example by OnGameLost. Errors are logged so the timer keeps running.
    /// </summary>
    private void TickMechanics() {
        if (this.memory.mProc.Process == null) return;
        if (!this.interviewEffects.Enabled) this.interviewEffects.SetEnabled(true);
        try { this.interviewEffects.Tick(); }
        catch (Exception error) {
            Logger.Error("Interview-Wirkungen konnten nicht angezeigt werden", error);
        }
    }

    /// <summary>
    /// The dialog is disposed as soon as it closes.
    /// </summary>
    private void ShowAbout() { using (AboutDialog dialog = new AboutDialog()) this.ShowDialogBox(dialog); }
}
}
