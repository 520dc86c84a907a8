/*
 * Shows one club's record from the running game in a form and writes edits back. RefreshValues
 * reads the record for Club through the game model, keeps it in shown and fills the controls from
 * it. Save clones shown, copies the edited values into the clone and passes both the original and
 * the clone to SaveClub, then reloads. Club must be set before RefreshValues, and Save does
 * nothing until a refresh has found a club. The labels next to image and trouble follow their
 * numbers through ValueChanged handlers.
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
    /// „Verein“: names, season start money, advertising, outfitter, image and trouble with the
    /// association.
    /// </summary>
    internal sealed class ClubView : TrainerView
    {
        /// <summary>
        /// Model that reads and writes club records.
        /// </summary>
        private readonly A3Game game;
        /// <summary>
        /// Last record read; Save uses it as the base for the clone and as the original passed to
        /// SaveClub.
        /// </summary>
        private ClubInfo shown;

        /// <summary>
        /// Input is capped at 19, 3 and 19 characters; Save trims the text but does not check its
        /// length again.
        /// </summary>
        private readonly TextBox clubName = new TextBox { MaxLength = 19 };
        private readonly TextBox shortName = new TextBox { MaxLength = 3 };
        private readonly TextBox city = new TextBox { MaxLength = 19 };
        /// <summary>
        /// Start money may go down to int.MinValue, while ads and outfitter stop at 0. All three go
        /// up to int.MaxValue, so the (int) casts in Save stay in range.
        /// </summary>
        private readonly NumericUpDown startMoney = Money(int.MinValue);
        private readonly NumericUpDown ads = Money(0);
        private readonly Label adsContract = new Label();
        private readonly NumericUpDown outfitter = Money(0);
        private readonly Label outfitterContract = new Label();
        private readonly NumericUpDown image = new NumericUpDown { Maximum = 255 };
        private readonly Label imageText = new Label();
        /// <summary>
        /// The upper bound is the mask, which is why RefreshValues masks the stored value before
        /// showing it.
        /// </summary>
        private readonly NumericUpDown trouble = new NumericUpDown { Maximum = Tables.AssociationTroubleMask };
        private readonly Label troubleText = new Label();
        private readonly Button save = new Button { Text = "Speichern" };
        private readonly Button reload = new Button { Text = "Neu laden" };
        private readonly Label status = new Label();

        /// <summary>
        /// Key passed to ReadClub; set it before calling RefreshValues.
        /// </summary>
        internal ClubKey Club { get; set; }

        internal ClubView(ProcessMemory memory, A3Game game) : base(memory)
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
            var names = new GroupBox { Text = "Namen", Bounds = new Rectangle(8, 6, 598, 102) };
            var y = 22;

            // Captures y and moves it down 27 px per row, so y is reset to 22 for each group.
            void Add(GroupBox group, string caption, Control input, int width, Label note = null)
            {
                group.Controls.Add(new Label { Text = caption, Bounds = new Rectangle(12, y + 3, 170, 18) });
                input.SetBounds(190, y, width, 21);
                group.Controls.Add(input);
                if (note != null)
                {
                    // The note starts 10 px right of the input and always ends at x 580 inside the
                    // 598 px group, e.g. width 120 gives x 320 and width 260.
                    note.SetBounds(200 + width, y + 3, 380 - width, 18);
                    group.Controls.Add(note);
                }
                y += 27;
            }

            Add(names, "Name", clubName, 160); Add(names, "Kurzname", shortName, 60); Add(names, "Ort", city, 160);
            Controls.Add(names);
            var money = new GroupBox { Text = "Geld", Bounds = new Rectangle(8, 114, 598, 102) };
            y = 22;
            Add(money, "Startgeld der Saison", startMoney, 120);
            Add(money, "Werbung", ads, 120, adsContract);
            Add(money, "Ausrüster", outfitter, 120, outfitterContract);
            Controls.Add(money);
            var standing = new GroupBox { Text = "Ansehen", Bounds = new Rectangle(8, 222, 598, 75) };
            y = 22;
            Add(standing, "Image", image, 60, imageText);
            Add(standing, "Ärger mit dem Verband", trouble, 60, troubleText);
            Controls.Add(standing);
            // RefreshValues also sets these texts directly, because ValueChanged does not fire
            // when the loaded value equals the current one.
            image.ValueChanged += delegate { imageText.Text = Tables.ClubImage((int)image.Value); };
            trouble.ValueChanged += delegate { troubleText.Text = Tables.Association((int)trouble.Value); };
            save.SetBounds(8, 332, 110, 25); save.Click += delegate { Save(); };
            reload.SetBounds(124, 332, 110, 25); reload.Click += delegate { RefreshValues(); };
            status.SetBounds(240, 336, 366, 20);
            Controls.AddRange(new Control[] { save, reload, status });
        }

        internal void RefreshValues()
        {
            // Null when no game is running or the club is not found; Save then does nothing.
            shown = IsGameRunning() ? game.ReadClub(Club) : null;
            save.Enabled = shown != null;
            if (shown == null)
            {
                ClearAllFields(this);
                // The four note labels are blanked so no text from a previous club remains.
                adsContract.Text = outfitterContract.Text = imageText.Text = troubleText.Text = "";
                status.Text = "Kein Verein gefunden";
                return;
            }
            clubName.Text = shown.Name;
            shortName.Text = shown.ShortName;
            city.Text = shown.City;
            // SetNumber clamps to the control's range, so a stored image of 300 would show as 255
            // and be saved as 255.
            SetNumber(startMoney, shown.SeasonStartMoney);
            SetNumber(ads, shown.Ads);
            adsContract.Text = shown.HasAdsContract ? "mit Vertrag" : "kein Vertrag";
            SetNumber(outfitter, shown.Outfitter);
            outfitterContract.Text = shown.HasOutfitter ? "mit Vertrag" : "kein Vertrag";
            SetNumber(image, shown.Image);
            imageText.Text = Tables.ClubImage(shown.Image);
            SetNumber(trouble, shown.Trouble & Tables.AssociationTroubleMask);
            troubleText.Text = Tables.Association(shown.Trouble & Tables.AssociationTroubleMask);
            status.Text = "";
        }

        private void Save()
        {
            // Returns without writing if nothing was loaded or the game is no longer running.
            if (shown == null || !IsGameRunning(false)) return;
            // The clone keeps shown unchanged, so SaveClub receives the old and new values side by
            // side.
            var data = shown.Clone();
            // An empty or whitespace-only name keeps the old name.
            data.Name = clubName.Text.Trim().Length > 0 ? clubName.Text.Trim() : shown.Name;
            data.ShortName = shortName.Text.Trim().Length > 0 ? shortName.Text.Trim() : shown.ShortName;
            data.City = city.Text.Trim().Length > 0 ? city.Text.Trim() : shown.City;
            data.SeasonStartMoney = (int)startMoney.Value;
            data.Ads = (int)ads.Value;
            data.Outfitter = (int)outfitter.Value;
            data.Image = (int)image.Value;
            // Only the five trouble bits are edited; the bits above them are kept.
            data.Trouble = shown.Trouble & ~Tables.AssociationTroubleMask | (int)trouble.Value;
            try
            {
                game.SaveClub(shown, data);
                Logger.Debug("Vereinsdaten gespeichert");
                // The refresh clears the status, so the message is set after it.
                RefreshValues();
                status.Text = "Gespeichert";
            }
            catch (Exception ex)
            {
                Logger.Error("Vereinsdaten konnten nicht gespeichert werden", ex);
                // shown is left as it was, so Save can be retried with the same edits.
                status.Text = "Fehler beim Speichern";
            }
        }

        internal static NumericUpDown Money(int minimum)
        {
            // Thousands separators only change the display; the range runs from minimum to
            // int.MaxValue.
            return new NumericUpDown { Minimum = minimum, Maximum = int.MaxValue, ThousandsSeparator = true };
        }

        internal static void SetNumber(NumericUpDown number, int value)
        {
            // Setting Value outside Minimum..Maximum throws, so the value is clamped first, e.g.
            // -5 becomes 0 on a control with Minimum 0.
            number.Value = Math.Min(Math.Max(value, number.Minimum), number.Maximum);
        }
    }
}
