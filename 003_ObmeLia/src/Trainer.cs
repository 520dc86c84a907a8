/*
 * Connects the program's views to one shared ProcessMemory and ProcessController, adds extra menu
 * entries at runtime, and sends menu clicks through Open or Remember so each screen is recorded
 * under a key made of view type and title. Save-game work goes through SaveGameView.Editor, and
 * opening, closing and leaving the form all pass through ConfirmDiscardSaveGame, which offers to
 * save unsaved changes first. File and folder errors from opening, saving and highscore loading
 * are logged, reported through ShowMessage and returned as false. ShowMessage and ShowDialogBox
 * are internal settable delegates, so assigning them changes how every message and dialog of this
 * form is shown.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AnstossTrainer.Shared;
using ObmeLia.Controller;
using ObmeLia.Model;
using ObmeLia.View;

namespace ObmeLia
{
    public partial class Trainer : TrainerShell
    {
        /// <summary>
        /// In this file Anstoss is only read by SaveGameFolder, which takes the folder of its
        /// process's main module.
        /// </summary>
        internal Game Anstoss { get; private set; }
        internal ProcessMemory Memory { get; private set; }
        internal ClubView ClubView { get; private set; }
        internal PlayerView PlayerView { get; private set; }
        internal CoachView CoachView { get; private set; }
        internal HelpView HelpView { get; private set; }
        internal SaveGameView SaveGameView { get; private set; }
        internal HighscoreView HighscoreView { get; private set; }
        internal MechanicsView MechanicsView { get; private set; }
        internal LeagueView LeagueView { get; private set; }
        
        /// <summary>
        /// Created with this form and handed to the memory views; its Observe method becomes the
        /// thread start given to InitShell.
        /// </summary>
        protected readonly ProcessController processController;

        public Trainer()
        {
            InitializeComponent();

            // Memory and processController must exist before the views, because every memory view
            // takes both in its constructor.
            this.Memory = new ProcessMemory();
            this.Anstoss = new Game();

            processController = new ProcessController(this);

            PlayerView = new PlayerView(this.Memory, this.processController);
            // ClubChosen events from both views are handled by this form, which names the screen
            // after the chosen club and records it for navigation.
            PlayerView.ClubChosen += PlayerView_ClubChosen;
            ClubView = new ClubView(this.Memory, this.processController);
            ClubView.ClubChosen += ClubView_ClubChosen;
            CoachView = new CoachView(this.Memory, this.processController);
            MechanicsView = new MechanicsView(this.Memory, this.processController);
            LeagueView = new LeagueView(this.Memory, this.processController);
            HelpView = new HelpView();

            SaveGameView = new SaveGameView();
            // Any change reported by the save-game view shows its screen again, so the " *" marker
            // in the title follows the modified state.
            SaveGameView.Modified += (s, e) => ShowSaveGameScreen();
            // These delegates are assigned before any handler that calls them can run; both use
            // this form as owner.
            ShowMessage = (text, caption, buttons, icon) =>
                MessageBox.Show(this, text, caption, buttons, icon);
            ShowDialogBox = form => form.ShowDialog(this);

            HighscoreView = new HighscoreView();
            HighscoreView.SaveFailed = message => ShowMessage(message,
                "Highscores speichern", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            // The highscores entry goes just before toolStripSeparator3, so it follows "Speichern
            // unter …" and precedes "Schließen".
            var highscoresItem = new ToolStripMenuItem
            {
                Name = "highscoresToolStripMenuItem",
                Text = "Highscores …",
            };
            highscoresItem.Click += HighscoresToolStripMenuItem_Click;
            spielstandToolStripMenuItem.DropDownItems.Insert(
                spielstandToolStripMenuItem.DropDownItems.IndexOf(toolStripSeparator3), highscoresItem);

            var mechanicsItem = new ToolStripMenuItem
            {
                Name = "spielmechanikenToolStripMenuItem",
                Text = "Spielmechaniken",
            };
            mechanicsItem.Click += MechanicsToolStripMenuItem_Click;
            // Mechanics is inserted before Spielstand and leagues before mechanics, giving the
            // top-level order Verein, Spieler, Trainer, Ligen, Spielmechaniken, Spielstand, ?.
            menuStrip.Items.Insert(menuStrip.Items.IndexOf(spielstandToolStripMenuItem), mechanicsItem);

            var leaguesItem = new ToolStripMenuItem
            {
                Name = "ligenToolStripMenuItem",
                Text = "Ligen",
            };
            leaguesItem.Click += LeaguesToolStripMenuItem_Click;
            menuStrip.Items.Insert(menuStrip.Items.IndexOf(mechanicsItem), leaguesItem);

            // The Spielstand menu is hidden and its Ctrl+O and Ctrl+S shortcuts are cleared, while
            // its click handlers stay wired and OpenSaveGame and SaveSaveGame stay internal.
            spielstandToolStripMenuItem.Visible = false;
            spielstandOeffnenToolStripMenuItem.ShortcutKeys = Keys.None;
            spielstandSpeichernToolStripMenuItem.ShortcutKeys = Keys.None;

            this.InitShell(this.ContentPanel, new System.Threading.ThreadStart(this.processController.Observe));
            
            FormClosing += Trainer_FormClosing;
            // The views are created here rather than in InitializeComponent, so components does
            // not own them; they are disposed one by one when the form is disposed.
            Disposed += (s, e) =>
                {
                    foreach (Control view in new Control[] { PlayerView, ClubView, CoachView, LeagueView,
                        MechanicsView, HelpView, SaveGameView, HighscoreView })
                    {
                        view.Dispose();
                    }
                };
        
            // The own squad is shown first with a null title, then recorded under the "Eigene
            // Mannschaft" key with an action that reloads the OWN player list when navigated back
            // to.
            ShowScreen(PlayerView, null);
            AddNavigationButtons(menuStrip);
            RecordNavigation(ScreenKey(PlayerView, "Eigene Mannschaft"), () =>
                {
                    ShowScreen(PlayerView, "Eigene Mannschaft");
                    PlayerView.RefreshPlayerListView(PlayerEnums.AddressType.OWN);
                });
        }

        /// <summary>
        /// Open hands Navigate a key and an action that shows the view and then runs load if one
        /// was given; for example ClubView with "Eigener Verein" gets the key "ClubView:Eigener
        /// Verein".
        /// </summary>
        private void Open(UserControl view, string title, Action load = null)
        {
            Navigate(ScreenKey(view, title), () =>
                {
                    ShowScreen(view, title);
                    if (load != null)
                        load();
                });
        }

        /// <summary>
        /// Unlike Open, this only records the screen; callers call ShowScreen themselves first, and
        /// load must not be null because the recorded action calls it directly.
        /// </summary>
        private void Remember(UserControl view, string title, Action load)
        {
            RecordNavigation(ScreenKey(view, title), () =>
                {
                    ShowScreen(view, title);
                    load();
                });
        }

        /// <summary>
        /// The same view with different titles gives different keys, such as "PlayerView:Nächster
        /// Gegner" and "PlayerView:Jugendspieler".
        /// </summary>
        private static string ScreenKey(UserControl view, string title)
        {
            return view.GetType().Name + ":" + title;
        }

        private void OwnClubToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Open(ClubView, "Eigener Verein", () =>
                ClubView.RefreshValues(PlayerEnums.AddressType.OWN, null));
        }

        private void TrainerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only items built in RefreshTrainerMenu use this handler, and their Tag holds the
            // boxed int trainer key; the item text becomes the title, so each trainer gets its own
            // navigation key.
            var item = (ToolStripMenuItem) sender;
            var trainerIndex = (int) item.Tag;
            Open(CoachView, item.Text, () => CoachView.RefreshValues(PlayerEnums.AddressType.OWN, trainerIndex));
        }

        /// <summary>
        /// The submenu is cleared and rebuilt on every call, so an empty list leaves it empty;
        /// MechanicsView receives the same list.
        /// </summary>
        internal void RefreshTrainerMenu(List<KeyValuePair<int, Coach>> activeTrainers)
        {
            trainerToolStripMenuItem.DropDownItems.Clear();
            foreach (var trainer in activeTrainers)
            {
                var item = new ToolStripMenuItem(TrainerName(trainer)) { Tag = trainer.Key };
                item.Click += TrainerToolStripMenuItem_Click;
                trainerToolStripMenuItem.DropDownItems.Add(item);
            }
            MechanicsView.SetTrainers(activeTrainers);
        }

        internal static string TrainerName(KeyValuePair<int, Coach> trainer)
        {
            // Missing names fall back to a one-based label: with both name parts empty and key 0
            // the result is "Trainer 1"; with Firstname "A" and Lastname "" it is "A".
            var name = (trainer.Value.Firstname + " " + trainer.Value.Lastname).Trim();
            return name.Length > 0 ? name : string.Format("Trainer {0}", trainer.Key + 1);
        }

        private void MechanicsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Open(MechanicsView, "Spielmechaniken", MechanicsView.RefreshValues);
        }

        private void LeaguesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Open(LeagueView, "Ligen", LeagueView.RefreshValues);
        }

        private void OtherClubDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The club is captured when the menu is clicked, so returning to this recorded screen
            // later shows that same club even if ChosenClub has changed.
            var club = ClubView.ChosenClub;
            Open(ClubView, "Anderer Verein", () => ClubView.ShowClub(club));
        }

        private void ClubView_ClubChosen(ClubSquads.Entry club)
        {
            // A club picked in ClubView gets a title with its name, which also makes its
            // navigation key unique per club.
            var title = "Vereinsdaten: " + club.Name;
            ShowScreen(ClubView, title);
            Remember(ClubView, title, () => ClubView.ShowClub(club));
        }

        private void OwnPlayersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Open(PlayerView, "Eigene Mannschaft", () =>
                PlayerView.RefreshPlayerListView(PlayerEnums.AddressType.OWN));
        }

        private void OpponentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Open(PlayerView, "Nächster Gegner", () =>
                PlayerView.RefreshPlayerListView(PlayerEnums.AddressType.OPPONENT));
        }

        private void TraineeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Open(PlayerView, "Jugendspieler", () =>
                PlayerView.RefreshPlayerListView(PlayerEnums.AddressType.TRAINEE));
        }

        private void OtherClubToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // As in the club data handler, the chosen club is captured at click time and shown
            // with the CLUB address type.
            var club = PlayerView.ChosenClub;
            Open(PlayerView, "Anderer Verein", () => PlayerView.ShowClub(club, PlayerEnums.AddressType.CLUB));
        }

        private void PlayerView_ClubChosen(ClubSquads.Entry club, PlayerEnums.AddressType type)
        {
            // TRAINEE selections are titled "Jugendspieler: name", every other type "Verein:
            // name", and the type is kept so the recorded screen reloads the same list.
            var prefix = type == PlayerEnums.AddressType.TRAINEE ? "Jugendspieler" : "Verein";
            var title = prefix + ": " + club.Name;
            ShowScreen(PlayerView, title);
            Remember(PlayerView, title, () => PlayerView.ShowClub(club, type));
        }

        private void HelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Help content is loaded before navigation, so the view has its content when it is
            // shown.
            HelpView.EnsureHelpLoaded();
            Open(HelpView, "Hilfe");
        }

        private void AboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var aboutDialog = new AboutDialog())
            {
                ShowDialogBox(aboutDialog);
            }
        }

        internal Func<Form, DialogResult> ShowDialogBox { get; set; }
        internal Func<string, string, MessageBoxButtons, MessageBoxIcon, DialogResult> ShowMessage { get; set; }

        /// <summary>
        /// Null means no save game is loaded; every save-game path checks it before touching File.
        /// </summary>
        private SaveGameEditor SaveGame { get { return SaveGameView.Editor; } }

        private const string SaveGameFilter = "Spielstände (*.gld)|*.gld|Alle Dateien (*.*)|*.*";

        /// <summary>
        /// Saving, saving under a new name and closing are enabled only when a save game is loaded;
        /// opening always stays enabled.
        /// </summary>
        private void SaveGameToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            var loaded = SaveGame != null;
            spielstandSpeichernToolStripMenuItem.Enabled = loaded;
            spielstandSpeichernUnterToolStripMenuItem.Enabled = loaded;
            spielstandSchliessenToolStripMenuItem.Enabled = loaded;
        }

        private void OpenSaveGameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Cancelling the save prompt, or a save that fails, keeps the current save game and
            // skips the file dialog.
            if (!ConfirmDiscardSaveGame())
                return;

            using (var dialog = new OpenFileDialog
                {
                    Filter = SaveGameFilter,
                    Title = "Spielstand öffnen",
                })
            {
                // The dialog starts in the game's folder only when SaveGameFolder finds one;
                // otherwise it keeps its default directory.
                var folder = SaveGameFolder();
                if (folder != null)
                    dialog.InitialDirectory = folder;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                OpenSaveGame(dialog.FileName);
            }
        }

        /// <summary>
        /// Only I/O, invalid-data and access errors are caught and turned into a warning and false;
        /// any other exception reaches the caller, and the view is left unchanged.
        /// </summary>
        internal bool OpenSaveGame(string path)
        {
            SaveGameEditor save;
            try
            {
                save = SaveGameEditor.Open(path);
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
            {
                Logger.Warn("Spielstand " + path + " konnte nicht geöffnet werden", ex);
                ShowMessage(ex.Message, "Spielstand öffnen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            SaveGameView.ShowSaveGame(save);
            ShowSaveGameScreen();
            return true;
        }

        private void SaveSaveGameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveSaveGame(null);
        }

        private void SaveSaveGameAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (SaveGame == null)
                return;

            // The dialog is prefilled with the current file's name and folder, so confirming it
            // unchanged saves back to the same path.
            using (var dialog = new SaveFileDialog
                {
                    Filter = SaveGameFilter,
                    Title = "Spielstand speichern unter",
                    FileName = Path.GetFileName(SaveGame.File.Path),
                })
            {
                dialog.InitialDirectory = Path.GetDirectoryName(SaveGame.File.Path);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SaveSaveGame(dialog.FileName);
            }
        }

        internal bool SaveSaveGame(string path)
        {
            if (SaveGame == null)
                return false;

            try
            {
                // A null path saves in place; the second argument is true when the path is null or
                // equal to the current one, so Save As to the same file is treated like Save.
                SaveGame.File.Save(path, path == null || path == SaveGame.File.Path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Logger.Warn("Spielstand konnte nicht gespeichert werden", ex);
                ShowMessage(ex.Message, "Spielstand speichern", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Showing the screen again refreshes the title, which drops the " *" marker if the
            // save cleared IsModified.
            ShowSaveGameScreen();
            return true;
        }

        private void CloseSaveGameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!ConfirmDiscardSaveGame())
                return;
            // After the view is cleared, the own squad screen is shown under its recorded title.
            SaveGameView.Clear();
            ShowScreen(PlayerView, "Eigene Mannschaft");
        }

        private void Trainer_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close already cancelled elsewhere is left alone; otherwise answering Cancel, or a
            // failed save after Yes, keeps the form open.
            if (!e.Cancel && !ConfirmDiscardSaveGame())
                e.Cancel = true;
        }

        /// Returns <c>true</c> when nothing is loaded or the caller may replace or drop it.
        private bool ConfirmDiscardSaveGame()
        {
            if (SaveGame == null || !SaveGame.File.IsModified)
                return true;

            // Yes returns whether saving succeeded, so a failed save keeps the file; No discards
            // the changes; Cancel returns false.
            var answer = ShowMessage(
                "Änderungen an " + Path.GetFileName(SaveGame.File.Path) + " speichern?",
                "Spielstand", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.Yes)
                return SaveSaveGame(null);
            return answer == DialogResult.No;
        }

        private void ShowSaveGameScreen()
        {
            if (SaveGame == null)
                return;

            var name = Path.GetFileName(SaveGame.File.Path);
            // For example a modified file "a.gld" gives the title "Spielstand a.gld *".
            ShowScreen(SaveGameView, "Spielstand " + name + (SaveGame.File.IsModified ? " *" : ""));
        }

        private void HighscoresToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var folder = SaveGameFolder();
            // A null folder, when the game process is unknown, or one that HighscoreFiles does not
            // accept makes the user pick the folder; cancelling the picker aborts.
            if (!HighscoreFiles.IsGameFolder(folder))
            {
                using (var dialog = new FolderBrowserDialog { Description = "Ordner von Anstoss 2 Gold" })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                        return;
                    folder = dialog.SelectedPath;
                }
            }
            OpenHighscores(folder);
        }

        internal bool OpenHighscores(string folder)
        {
            HighscoreFiles files;
            try
            {
                // ArgumentException is caught alongside I/O and access errors, so a folder path
                // the file API rejects gives a warning instead of an exception.
                files = HighscoreFiles.Load(folder);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                Logger.Warn("Highscores in " + folder + " konnten nicht gelesen werden", ex);
                ShowMessage(ex.Message, "Highscores", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // The view receives the loaded files before navigation, so the screen is filled when
            // it is shown.
            HighscoreView.ShowFiles(files);
            Open(HighscoreView, "Highscores");
            return true;
        }

        private string SaveGameFolder()
        {
            try
            {
                // A missing process or main module yields null; reading MainModule can also throw
                // these two exceptions, which give null as well.
                var executable = Anstoss.Process?.MainModule?.FileName;
                return executable != null ? Path.GetDirectoryName(executable) : null;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is Win32Exception)
            {
                return null;
            }
        }
    }
}
