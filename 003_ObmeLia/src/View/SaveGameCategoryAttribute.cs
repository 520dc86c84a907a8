/*
 * Gives PropertyGrid categories the fixed order of Order instead of an alphabetical one. Each
 * known category name gets leading tab characters, more of them for names that come earlier in
 * Order, so sorting puts those names in that order.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObmeLia.View {
    /// <summary>
    /// Kategorie des PropertyGrid, sortiert nach der festen Reihenfolge in <see cref="Order"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SaveGameCategoryAttribute : CategoryAttribute {
        private static readonly string[] Order = {
            "Spielstand",
            "Allgemein",
            "Person",
            "Verein",
            "Fähigkeiten",
            "Verfassung",
            "Stimmung",
            "Vertrag",
            "Statistik",
            "Mannschaft",
            "Taktik",
            "Fans",
            "Trikots",
            "Finanzen",
            "Stadion",
            "Kompetenzen (aktuelle Stufe)",
            "Aktien",
        };

        public SaveGameCategoryAttribute(string name)
            : base(name) {
        }

        protected override string GetLocalizedString(string value) {
            int index = Array.IndexOf(Order, value);
            // With 17 names, Spielstand (index 0) gets 17 tabs and Aktien (index 16) gets one; a
            // name that is not in Order comes back unchanged.
            return index >= 0 ? new String('\t', Order.Length - index) + value : value;
        }
    }
}
