using System;
using System.ComponentModel;
using System.Globalization;

namespace ObmeLia.View {
    /// <summary>
    /// Zeigt boolsche Werte im PropertyGrid als Ja/Nein statt True/False. Das Speichern
    /// akzeptiert "Ja"/"Nein" (ohne diese Umkehrung scheitert der Wert sofort) und
    /// zusätzlich die englischen Wörter.
    /// </summary>
    public sealed class YesNoConverter : BooleanConverter {
        /// <summary>
        /// Only bool-to-string output is changed; every other conversion goes to BooleanConverter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
            if (destinationType == typeof(string) && value is bool) {
                return (bool)value ? "Ja" : "Nein";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Accepts "Ja" and "Nein" in any case and with surrounding spaces. Other text, such as
        /// "True" or "False", and non-strings are left to BooleanConverter.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            string text = value as string;
            if (text != null) {
                if (String.Equals(text.Trim(), "Ja", StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
                if (String.Equals(text.Trim(), "Nein", StringComparison.OrdinalIgnoreCase)) {
                    return false;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
