/*
 * Edits a bit-field enum value in a drop-down of check boxes. It asks FlagsEnumConverter.Members
 * for the single-bit members that fit the edited object and ticks each member whose bits are all
 * set in the current value. After the drop-down closes, it sets or clears exactly those members'
 * bits, so bits that no listed member covers pass through unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ObmeLia.View {
    /// <summary>
    /// Drop-down mit Kontrollkästchen für die Bits eines Bitfelds (siehe FlagsEnumConverter).
    /// Bits, die kein Eintrag nennt, bleiben erhalten.
    /// </summary>
    public sealed class FlagsEnumEditor : UITypeEditor {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
            var service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (service == null || !(value is Enum)) {
                return value;
            }
            ulong bits = Convert.ToUInt64(value, CultureInfo.InvariantCulture);
            var list = new CheckedListBox { CheckOnClick = true, BorderStyle = BorderStyle.None, IntegralHeight = true };
            var members = FlagsEnumConverter.Members(value.GetType(), context);
            foreach (FieldInfo member in members) {
                list.Items.Add(FlagsEnumConverter.Caption(member), (bits & FlagsEnumConverter.Bits(member)) == FlagsEnumConverter.Bits(member));
            }
            // Shows at most 12 rows; for example, 20 members give 12 * ItemHeight + 4 pixels and
            // the rest scroll.
            list.Height = Math.Min(members.Count, 12) * list.ItemHeight + 4;
            // DropDownControl returns only once the drop-down closes, so the loop below reads the
            // user's final ticks.
            service.DropDownControl(list);
            for (int i = 0; i < members.Count; i++) {
                ulong bit = FlagsEnumConverter.Bits(members[i]);
                bits = list.GetItemChecked(i) ? bits | bit : bits & ~bit;
            }
            return Enum.ToObject(value.GetType(), bits);
        }
    }
}
