/*
 * Hosts the trainer views as tab pages of one TabControl. Add and AddClubChoice return the same
 * instance, so setup calls can be chained. The theme is applied again after each change so newly
 * added controls are styled too.
 */
using System.Drawing;
using System.Windows.Forms;
using AnstossTrainer.Shared;

namespace A3_Trainer.View
{
    /// <summary>
    /// Tabs for the Anstoss-3 trainer window.
    /// </summary>
    internal sealed class PagesView : UserControl
    {
        private readonly TabControl tabs = new TabControl();

        internal PagesView()
        {
            Size = new Size(630, 423);
            Font = new Font("Microsoft Sans Serif", 8.25f);
            tabs.SetBounds(4, 4, 622, 415);
            tabs.ItemSize = new Size(80, 18);
            Controls.Add(tabs);
            A3Theme.Apply(this);
        }

        /// <summary>
        /// Puts the club selector above the tabs.
        /// </summary>
        internal PagesView AddClubChoice(ClubPicker picker)
        {
            // Moves the tabs down 26 pixels and shortens them by the same amount, which frees a
            // strip at the top for the picker.
            tabs.SetBounds(4, 30, 622, 389);
            picker.PlaceIn(this);
            A3Theme.Apply(this);
            return this;
        }

        internal PagesView Add(string title, UserControl view)
        {
            var page = new TabPage(title);
            view.Dock = DockStyle.Fill;
            page.Controls.Add(view);
            tabs.TabPages.Add(page);
            A3Theme.Apply(page);
            return this;
        }
    }
}
