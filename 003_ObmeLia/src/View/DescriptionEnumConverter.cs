using System;
using System.ComponentModel;
using System.Globalization;
using ObmeLia.Model;

namespace ObmeLia.View {
    /// <summary>
    /// Zeigt Enum-Werte im PropertyGrid mit ihrem [Description]-Text (sonst Name oder Zahl) und
    /// bietet alle Werte des Enums zur Auswahl an. Beim Speichern zählen Text und Name.
    /// </summary>
    public sealed class DescriptionEnumConverter : EnumConverter {
        public DescriptionEnumConverter(Type type) : base(type) {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
            if (destinationType == typeof(string) && value is Enum) {
                return PlayerEnums.GetDescription((Enum)value);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// A description or name matches in any case; other text (a number, several names) is
        /// left to EnumConverter.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            string text = value as string;
            if (text != null) {
                foreach (Enum member in Enum.GetValues(this.EnumType)) {
                    if (String.Equals(text.Trim(), PlayerEnums.GetDescription(member), StringComparison.OrdinalIgnoreCase)
                        || String.Equals(text.Trim(), member.ToString(), StringComparison.OrdinalIgnoreCase)) {
                        return member;
                    }
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
