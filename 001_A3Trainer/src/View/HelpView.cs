/*
 * Builds the help tabs from HelpDocument the first time the control becomes visible, not at
 * construction. Each page gets a top-level tab. A page with one section shows its RTF in a
 * read-only RichTextBox; a page with several gets an inner tab per section, titled by the section
 * or, if untitled, by the page.
 */
using System.Windows.Forms;
using AnstossTrainer.Shared;
/**
 * The manual: the text of the help page, built from the executable. A topic with
 * several sections gets its own inner tabs, every box scrolls by itself.
 */
namespace A3_Trainer.View {
sealed class HelpView : UserControl {
bool loaded;
readonly TabControl pages = new TabControl();

internal
HelpView() {
    Size = new System.Drawing.Size(630, 423);
    Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f);
    pages.SetBounds(4, 4, 622, 415);
    pages.ItemSize = new System.Drawing.Size(80, 18);
    Controls.Add(pages);
    A3Theme.Apply(this);
}
internal void EnsureHelpLoaded() {
    if (loaded) return;
    // Set before building, so a later VisibleChanged never builds the tabs twice.
    loaded = true;
    foreach (HelpDocument.Page page in HelpDocument.FromResource().Pages) {
        TabPage tab = new TabPage(page.Title) { Padding = new Padding(4) };
        // Parse gives every page at least one section, so the other branch always has sections to
        // add.
        if (page.Sections.Count == 1) tab.Controls.Add(NewHelpBox(page.Sections[0].Value));
        else {
            TabControl inner = new TabControl { Dock = DockStyle.Fill };
            foreach (System.Collections.Generic.KeyValuePair<string, string> section in page.Sections) {
                TabPage innerTab = new TabPage(section.Key ?? page.Title) { Padding = new Padding(4) };
                innerTab.Controls.Add(NewHelpBox(section.Value));
                inner.TabPages.Add(innerTab);
            }
            tab.Controls.Add(inner);
        }
        pages.TabPages.Add(tab);
    }
    // Applied again so the theme reaches the tabs and boxes added here.
    A3Theme.Apply(this);
}
protected override void OnVisibleChanged(System.EventArgs e) {
    if (Visible) EnsureHelpLoaded();
    base.OnVisibleChanged(e);
}

static RichTextBox NewHelpBox(string rtf) {
    return new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BorderStyle = BorderStyle.None, BackColor = A3Theme.List, Rtf = rtf };
}}}
