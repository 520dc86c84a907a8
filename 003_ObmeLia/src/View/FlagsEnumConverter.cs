using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ObmeLia.Model;

namespace ObmeLia.View {
    /// <summary>
    /// Zeigt Bitfelder, deren Enums kein [Flags] tragen, als Liste der gesetzten Bits ("A, B")
    /// und liest eine solche Liste (oder eine Zahl) zurück.
    /// </summary>
    public sealed class FlagsEnumConverter : EnumConverter {
        public FlagsEnumConverter(Type type) : base(type) {
        }

        /// <summary>
        /// The single-bit members the edited object can have. A value declared a second time
        /// starts a second group (Skills: the goalkeeper's names, then the field player's), and
        /// only a goalkeeper gets the first group.
        /// </summary>
        internal static List<FieldInfo> Members(Type type, ITypeDescriptorContext context) {
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            int split = fields.Length;
            for (int i = 0; i < fields.Length && split == fields.Length; i++) {
                if (Bits(fields[i]) != 0 && fields.Take(i).Any(f => Bits(f) == Bits(fields[i]))) {
                    split = i;
                }
            }
            IEnumerable<FieldInfo> group = split == fields.Length || IsGoalkeeper(context) ? fields.Take(split) : fields.Skip(split);
            return group.Where(f => Bits(f) != 0).ToList();
        }

        internal static ulong Bits(FieldInfo field) {
            return Convert.ToUInt64(field.GetValue(null), CultureInfo.InvariantCulture);
        }

        internal static string Caption(FieldInfo field) {
            var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description != null ? description.Description : field.Name;
        }

        private static bool IsGoalkeeper(ITypeDescriptorContext context) {
            PropertyDescriptor position = context == null || context.Instance == null ? null : TypeDescriptor.GetProperties(context.Instance)["Position"];
            return position != null && Equals(position.GetValue(context.Instance), PlayerEnums.Position.TO);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
            if (destinationType == typeof(string) && value is Enum) {
                ulong bits = Convert.ToUInt64(value, CultureInfo.InvariantCulture);
                string[] names = Members(this.EnumType, context).Where(f => (bits & Bits(f)) == Bits(f)).Select(Caption).ToArray();
                // Bits no member names show as the number.
                return names.Length > 0 || bits == 0 ? String.Join(", ", names) : bits.ToString(CultureInfo.InvariantCulture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Reads "A, B" by caption or name, or a number; an unknown part throws FormatException,
        /// which the PropertyGrid shows as invalid input.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            string text = value as string;
            if (text == null) {
                return base.ConvertFrom(context, culture, value);
            }
            ulong bits;
            if (UInt64.TryParse(text.Trim(), out bits)) {
                return Enum.ToObject(this.EnumType, bits);
            }
            List<FieldInfo> members = Members(this.EnumType, context);
            bits = 0;
            foreach (string part in text.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0)) {
                FieldInfo member = members.FirstOrDefault(f => String.Equals(Caption(f), part, StringComparison.OrdinalIgnoreCase)
                    || String.Equals(f.Name, part, StringComparison.OrdinalIgnoreCase));
                if (member == null) {
                    throw new FormatException("Unbekannter Wert: " + part);
                }
                bits |= Bits(member);
            }
            return Enum.ToObject(this.EnumType, bits);
        }
    }
}
