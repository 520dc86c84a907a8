/*
 * Shows the highscore files of one folder for editing. A list box picks one of the highscore lists
 * or, as its extra last item, the season records, and a data grid bound to that list's entries
 * edits them in place. ShowFiles hands over the files and selects the last highscore list. Each
 * selection change rebuilds the columns and binding in ShowSelected. Save commits the open cell
 * edit before the files object writes everything back.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Logger = AnstossTrainer.Shared.Logger;

using ObmeLia.Model;

namespace ObmeLia.View {
    /// <summary>
    /// Zeigt je Highscore-Liste eine Tabelle (Platz/Vorname/Nachname/Jahre/Punkte/Level/Datum);
    /// Speichern schreibt die editierten Spalten zurueck.
    /// </summary>
    public class HighscoreView : UserControl {
        private readonly ListBox lists;
        private readonly DataGridView grid;
        private readonly Button saveButton;
        private readonly Label folderLabel;

        /// <summary>
        /// Set only by ShowFiles; while it is null the control is disabled and Save does nothing.
        /// </summary>
        internal HighscoreFiles Files { get; private set; }

        /// <summary>Meldet ein gescheitertes Speichern.</summary>
        internal Action<String> SaveFailed { get; set; }

        public HighscoreView() {
            Name = "HighscoreView";
            Size = new System.Drawing.Size(630, 423);
            Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);

            folderLabel = new Label();
            folderLabel.Name = "FolderLabel";
            folderLabel.Location = new System.Drawing.Point(8, 8);
            folderLabel.Size = new System.Drawing.Size(614, 16);
            folderLabel.AutoEllipsis = true;

            lists = new ListBox();
            lists.Name = "HighscoreLists";
            lists.Location = new System.Drawing.Point(8, 30);
            lists.Size = new System.Drawing.Size(150, 355);
            lists.IntegralHeight = false;
            lists.Items.AddRange(HighscoreFiles.ListNames.Cast<Object>().ToArray());
            // Appended after all list names, so its index equals ListNames.Length; ShowSelected
            // uses that index to tell the season records apart from the highscore lists.
            lists.Items.Add("Saisonrekorde");

            grid = new DataGridView();
            grid.Name = "HighscoreGrid";
            grid.Location = new System.Drawing.Point(166, 30);
            grid.Size = new System.Drawing.Size(456, 355);
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.BackgroundColor = System.Drawing.SystemColors.Window;
            // A value the bound property cannot take, such as letters in the points column, raises
            // no exception; the edit is canceled and the cell goes back to its previous value.
            grid.DataError += (s, e) => { e.ThrowException = false; e.Cancel = false; grid.CancelEdit(); };

            saveButton = new Button();
            saveButton.Name = "SaveButton";
            saveButton.Text = "Speichern";
            saveButton.Location = new System.Drawing.Point(508, 392);
            saveButton.Size = new System.Drawing.Size(114, 23);

            Controls.AddRange(new Control[] { folderLabel, lists, grid, saveButton });

            lists.SelectedIndexChanged += (s, e) => ShowSelected();
            saveButton.Click += (s, e) => Save();
            Enabled = false;
        }

        public void ShowFiles(HighscoreFiles files) {
            Files = files;
            folderLabel.Text = files != null ? files.Folder : "";
            Enabled = files != null;
            // Setting SelectedIndex to the index it already has raises no SelectedIndexChanged, so
            // in that case the grid is rebuilt by a direct call; with null files it ends up empty.
            if (lists.SelectedIndex != HighscoreFiles.ListNames.Length - 1) {
                lists.SelectedIndex = HighscoreFiles.ListNames.Length - 1; // loest neu aus
            } else {
                ShowSelected();
            }
        }

        private void ShowSelected() {
            // Columns are cleared first and AutoGenerateColumns is switched off, so the grid shows
            // only the columns added here.
            grid.Columns.Clear();
            int index = lists.SelectedIndex;
            if (Files == null || index < 0) {
                grid.DataSource = null;
                return;
            }
            grid.AutoGenerateColumns = false;
            if (index < HighscoreFiles.ListNames.Length) {
                // The last highscore list gets Alter instead of Jahre and an extra Saisons column.
                // Fill weights are relative: 40+90+110+50+55+70+45+80 = 540, so Platz takes 40/540
                // of the width.
                bool recordManagers = index == HighscoreFiles.ListNames.Length - 1;
                AddColumn("Rank", "Platz", 40, true);
                AddColumn("Firstname", "Vorname", 90);
                AddColumn("Lastname", "Nachname", 110);
                AddColumn("Years", recordManagers ? "Alter" : "Jahre", 50);
                if (recordManagers) {
                    AddColumn("Seasons", "Saisons", 55);
                }
                AddColumn("Points", "Punkte", 70);
                AddColumn("Level", "Level", 45);
                AddColumn("Date", "Datum", 80);
                grid.DataSource = Files.Entries(index);
            } else {
                AddColumn("Name", "Rekord", 160, true);
                AddColumn("Value", "Wert", 80);
                AddColumn("SecondValue", "Gegentore/Spiele", 80);
                AddColumn("Manager", "Manager", 100);
                AddColumn("Date", "Datum", 80);
                grid.DataSource = Files.SeasonRecords();
                // Rekorde ohne Zweitwert: die Zelle ist nicht editierbar
                foreach (DataGridViewRow row in grid.Rows) {
                    // This runs after DataSource is set because the rows exist only once the grid
                    // is bound; index 2 is SecondValue, the third column added above.
                    row.Cells[2].ReadOnly = !((SeasonRecord)row.DataBoundItem).HasSecondValue;
                }
            }
        }

        private void AddColumn(String property, String header, int weight, bool readOnly = false) {
            grid.Columns.Add(new DataGridViewTextBoxColumn {
                DataPropertyName = property, HeaderText = header, FillWeight = weight, ReadOnly = readOnly,
            });
        }

        internal bool Save() {
            if (Files == null) {
                return false;
            }
            // Commits an edit still open in a cell into the bound entry, so the last typed value
            // is written too.
            grid.EndEdit();
            try {
                Files.Save();
                return true;
            } catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
                Logger.Warn("Highscores in " + Files.Folder + " konnten nicht gespeichert werden", ex);
                SaveFailed?.Invoke(ex.Message);
                return false;
            }
        }
    }
}
