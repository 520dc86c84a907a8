using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace AnstossTrainer.Shared
{
    /// <summary>
    /// Base of the trainers' views: holds the game memory, checks that the game runs, clears the
    /// input fields and offers the checks for numeric text boxes.
    /// </summary>
    public class TrainerView : UserControl
    {
        protected TrainerView(ProcessMemory memory)
        {
            this.Memory = memory;
        }

        protected ProcessMemory Memory { get; private set; }

        protected virtual string GameDisplayName
        {
            get { return "Anstoss"; }
        }

        /// <summary>
        /// Whether the game is attached and still running. Unless silent, the user is told when
        /// it isn't.
        /// </summary>
        protected bool IsGameRunning(bool silent = true)
        {
            Process process = this.Memory.mProc.Process;
            if (process != null && !process.HasExited)
                return true;
            if (!silent)
                MessageBox.Show(this, GameDisplayName + " läuft nicht.", GameDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        /// <summary>
        /// Empties text boxes and combo boxes, unticks check boxes and resets numeric fields to
        /// their minimum, below root except inside the skipped controls.
        /// </summary>
        protected void ClearAllFields(Control root, ICollection<Control> skip = null)
        {
            foreach (Control control in root.Controls)
            {
                if (skip != null && skip.Contains(control))
                    continue;
                if (control is TextBox)
                    control.Text = "";
                else if (control is ComboBox)
                    ((ComboBox)control).SelectedIndex = -1;
                else if (control is CheckBox)
                    ((CheckBox)control).Checked = false;
                else if (control is NumericUpDown)
                    ((NumericUpDown)control).Value = ((NumericUpDown)control).Minimum;
                ClearAllFields(control, skip);
            }
        }

        /// <summary>Lets only digits and control keys such as Backspace through.</summary>
        protected void NumericOnly_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
                e.Handled = true;
        }

        protected void ByteMax255_TextChanged(object sender, EventArgs e)
        {
            Cap((TextBox)sender, byte.MinValue, byte.MaxValue);
        }

        protected void UshortMaxNumber_TextChanged(object sender, EventArgs e)
        {
            Cap((TextBox)sender, ushort.MinValue, ushort.MaxValue);
        }

        protected void Int16Range_TextChanged(object sender, EventArgs e)
        {
            Cap((TextBox)sender, short.MinValue, short.MaxValue);
        }

        protected void IntMaxNumber_TextChanged(object sender, EventArgs e)
        {
            Cap((TextBox)sender, int.MinValue, int.MaxValue);
        }

        /// <summary>
        /// Text outside the range, or no number at all, becomes the nearest limit (the maximum for
        /// text that is no number). Empty text and a lone minus stay, so the box can be cleared
        /// while typing.
        /// </summary>
        private static void Cap(TextBox box, long min, long max)
        {
            if (string.IsNullOrEmpty(box.Text) || box.Text == "-")
                return;
            long value;
            bool number = long.TryParse(box.Text, out value);
            if (number && value >= min && value <= max)
                return;
            box.Text = (number && value < min ? min : max).ToString();
            // Assigning Text puts the caret at the start, so it is moved to the end.
            box.SelectionStart = box.Text.Length;
        }
    }
}
