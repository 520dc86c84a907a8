/*
 * Lets the user browse and edit an open save game. The tree lists the overview, the managers and,
 * grouped by country, the clubs; a club's players are loaded only when its node is first expanded.
 * The property grid edits whatever entry the selected node carries. ShowSaveGame builds the tree
 * from a SaveGameEditor, Clear empties it, and Search fills a result node at the top. A grid edit
 * relabels every node showing that entry and raises Modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ObmeLia.Controller;
using ObmeLia.Model;

using PlayerEnums = ObmeLia.Model.PlayerEnums;

namespace ObmeLia.View {
    /// <summary>
    /// Editiert den geoeffneten Spielstand: links Baum (Spielstand -> Manager, Vereine ->
    /// Mannschaft), darueber die Suche, rechts das PropertyGrid fuer den gewaehlten Eintrag.
    /// Die Daten kommen vom <see cref="SaveGameEditor"/>.
    /// </summary>
    public class SaveGameView : UserControl {
        /// <summary>Hoechstzahl der angezeigten Suchtreffer.</summary>
        const int SearchLimit = 200;
        /// <summary>
        /// Text of the single untagged placeholder child that gives an unloaded club node its
        /// expand button; Tree_BeforeExpand replaces it with the squad.
        /// </summary>
        const String LazyMarker = "…";

        private readonly TextBox searchInput;
        private readonly Button searchButton;
        private readonly TreeView tree;
        private readonly PropertyGrid grid;
        /// <summary>
        /// Created by the first search and reused by later ones; it is reset to null wherever the
        /// tree is cleared, because the node is gone then.
        /// </summary>
        private TreeNode searchNode;

        public event EventHandler Modified;

        internal SaveGameEditor Editor { get; private set; }

        internal object SelectedEntry {
            get { return grid.SelectedObject; }
        }

        /// <summary>Baum mit den Eintraegen des Spielstands.</summary>
        internal TreeView Tree {
            get { return tree; }
        }

        public SaveGameView() {
            Name = "SaveGameView";
            Size = new System.Drawing.Size(630, 423);
            Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);

            searchInput = new TextBox();
            searchInput.Name = "SearchInput";
            searchInput.Location = new System.Drawing.Point(8, 9);
            searchInput.Size = new System.Drawing.Size(166, 20);

            searchButton = new Button();
            searchButton.Name = "SearchButton";
            searchButton.Text = "Suchen";
            searchButton.Location = new System.Drawing.Point(178, 8);
            searchButton.Size = new System.Drawing.Size(56, 22);

            tree = new TreeView();
            tree.Name = "SaveGameTree";
            tree.Location = new System.Drawing.Point(8, 36);
            tree.Size = new System.Drawing.Size(226, 379);
            // Keeps the selected node highlighted while focus is in the property grid.
            tree.HideSelection = false;

            grid = new PropertyGrid();
            grid.Name = "SaveGameGrid";
            grid.Location = new System.Drawing.Point(242, 8);
            grid.Size = new System.Drawing.Size(380, 407);
            grid.HelpVisible = false;
            grid.ToolbarVisible = false;
            grid.PropertySort = PropertySort.Categorized;

            Controls.Add(searchInput);
            Controls.Add(searchButton);
            Controls.Add(tree);
            Controls.Add(grid);

            searchButton.Click += (s, e) => Search();
            searchInput.KeyDown += SearchInput_KeyDown;
            tree.BeforeExpand += Tree_BeforeExpand;
            // Nodes without an entry in Tag, such as country or group nodes, leave the grid empty.
            tree.AfterSelect += (s, e) => grid.SelectedObject = e.Node == null ? null : e.Node.Tag as SaveGameEntry;
            grid.PropertyValueChanged += Grid_PropertyValueChanged;

            SetEnabled(false);
        }

        internal void ShowSaveGame(SaveGameEditor editor) {
            Editor = editor;
            // The Nodes.Clear below removes the old search node, so the next search has to create
            // a new one.
            searchNode = null;
            tree.BeginUpdate();
            tree.Nodes.Clear();

            TreeNode saveGameNode = new TreeNode("Spielstand") { Tag = editor.Overview };
            tree.Nodes.Add(saveGameNode);

            TreeNode managerNode = new TreeNode("Manager");
            foreach (SaveGameCoach coach in editor.Coaches) {
                managerNode.Nodes.Add(new TreeNode(coach.ToString()) { Tag = coach });
            }
            tree.Nodes.Add(managerNode);

            foreach (PlayerEnums.Country country in editor.Countries) {
                IList<SaveGameClub> clubs = editor.Clubs(country);
                if (clubs.Count == 0) {
                    continue;
                }
                TreeNode countryNode = new TreeNode(PlayerEnums.GetDescription(country));
                // Clubs are sorted by name in the current culture's order; countries and managers
                // keep the editor's order.
                foreach (SaveGameClub club in clubs.OrderBy(c => c.Name, StringComparer.CurrentCulture)) {
                    TreeNode clubNode = new TreeNode(club.Name) { Tag = club };
                    clubNode.Nodes.Add(LazyMarker); // Platzhalter bis zum Ausklappen
                    countryNode.Nodes.Add(clubNode);
                }
                tree.Nodes.Add(countryNode);
            }

            managerNode.Expand();
            tree.EndUpdate();
            Select(saveGameNode);
            SetEnabled(true);
        }

        internal void Clear() {
            Editor = null;
            searchNode = null;
            grid.SelectedObject = null;
            tree.Nodes.Clear();
            searchInput.Text = String.Empty;
            SetEnabled(false);
        }

        private void SetEnabled(bool enabled) {
            searchInput.Enabled = enabled;
            searchButton.Enabled = enabled;
        }

        private void SearchInput_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode != Keys.Return) {
                return;
            }
            // Keeps the Return key from also being handled by the text box once it has started the
            // search.
            e.SuppressKeyPress = true;
            Search();
        }

        internal void Search() {
            if (Editor == null) {
                return;
            }
            IList<SaveGamePlayer> hits = Editor.FindPlayers(searchInput.Text, SearchLimit);

            tree.BeginUpdate();
            if (searchNode == null) {
                searchNode = new TreeNode();
                tree.Nodes.Insert(0, searchNode);
            }
            searchNode.Nodes.Clear();
            // At most SearchLimit players come back, so a full result may hide more matches: 200
            // hits read "Suche (200+)", and 37 hits read "Suche (37)".
            searchNode.Text = hits.Count >= SearchLimit
                ? String.Format("Suche ({0}+)", SearchLimit)
                : String.Format("Suche ({0})", hits.Count);
            foreach (SaveGamePlayer player in hits) {
                searchNode.Nodes.Add(PlayerNode(player));
            }
            searchNode.Expand();
            tree.EndUpdate();

            // With no hits, the previous selection and grid content stay as they were.
            if (hits.Count > 0) {
                Select(searchNode.Nodes[0]);
            }
        }

        private void Select(TreeNode node) {
            tree.SelectedNode = node;
            // The grid is set here as well as in the AfterSelect handler, so the entry shown does
            // not depend on that event.
            grid.SelectedObject = node.Tag as SaveGameEntry;
        }

        private TreeNode PlayerNode(SaveGamePlayer player) {
            return new TreeNode(player.ToString()) {
                Tag = player,
            };
        }

        private void Tree_BeforeExpand(object sender, TreeViewCancelEventArgs e) {
            SaveGameClub club = e.Node.Tag as SaveGameClub;
            // Loads only on the first expansion. After that the children are player nodes, so the
            // single-untagged-placeholder check fails and the loaded nodes stay.
            if (club == null || e.Node.Nodes.Count != 1 || e.Node.Nodes[0].Text != LazyMarker || e.Node.Nodes[0].Tag != null) {
                return;
            }
            tree.BeginUpdate();
            e.Node.Nodes.Clear();
            foreach (ushort playerId in club.SquadIds) {
                // Squad players go directly under the club; amateurs, if there are any, get their
                // own Amateure node after them.
                e.Node.Nodes.Add(PlayerNode(Editor.Player(playerId)));
            }
            IList<ushort> amateurIds = club.AmateurIds;
            if (amateurIds.Count > 0) {
                TreeNode amateureNode = new TreeNode("Amateure");
                foreach (ushort playerId in amateurIds) {
                    amateureNode.Nodes.Add(PlayerNode(Editor.Player(playerId)));
                }
                e.Node.Nodes.Add(amateureNode);
            }
            tree.EndUpdate();
        }

        private void Grid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
            object entry = grid.SelectedObject;
            // The edited field may be a name, so every node for this entry is relabeled before the
            // grid redraws its values.
            RenameNodes(tree.Nodes, entry);
            grid.Refresh();
            Modified?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Namensfeld bearbeitet: der Knoten im Baum wird mitbenannt.</summary>
        private void RenameNodes(TreeNodeCollection nodes, object entry) {
            // Walks the whole tree recursively, so a player shown both among the search hits and
            // in an expanded squad has both nodes renamed.
            foreach (TreeNode node in nodes) {
                if (node.Tag != null && SameEntry(node.Tag, entry)) {
                    // The overview node keeps its fixed label; every other match takes the entry's
                    // ToString, the same text it was created with.
                    node.Text = node.Tag is SaveGameOverview ? "Spielstand" : node.Tag.ToString();
                }
                RenameNodes(node.Nodes, entry);
            }
        }

        /// <summary>
        /// Two different objects count as the same entry when both are SaveGameEntry of the same
        /// runtime type with equal Address, so nodes holding separate objects for one record still
        /// match.
        /// </summary>
        private static bool SameEntry(object a, object b) {
            if (a == b) {
                return true;
            }
            SaveGameEntry x = a as SaveGameEntry;
            SaveGameEntry y = b as SaveGameEntry;
            return x != null && y != null && x.GetType() == y.GetType()
                && x.Address == y.Address;
        }
    }
}
