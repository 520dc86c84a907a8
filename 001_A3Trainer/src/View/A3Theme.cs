using System.Drawing;
using System.Windows.Forms;

namespace A3_Trainer.View
{
    /// <summary>
    /// Colours of the Anstoss-3 trainer: a light green panel, dark text and white input fields.
    /// </summary>
    internal static class A3Theme
    {
        internal static readonly Color Panel = Color.FromArgb(232, 238, 228);
        internal static readonly Color Text = Color.FromArgb(24, 40, 24);
        internal static readonly Color List = Color.White;
        internal static readonly Color GreenDark = Color.FromArgb(0, 100, 0);

        /// <summary>
        /// Colours the control and everything below it; input and list controls get the list
        /// colour, buttons keep their system look.
        /// </summary>
        internal static void Apply(Control root)
        {
            if (root is TextBoxBase || root is ListControl || root is ListView || root is UpDownBase)
                root.BackColor = List;
            else if (!(root is ButtonBase) || root is CheckBox || root is RadioButton)
                root.BackColor = Panel;
            root.ForeColor = Text;
            foreach (Control child in root.Controls) Apply(child);
        }

        internal static void ApplyMenu(MenuStrip menu)
        {
            menu.BackColor = Panel;
            menu.ForeColor = Text;
        }
    }
}
