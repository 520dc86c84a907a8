using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObmeLia.Controller;
using ObmeLia.Model;
using Entry = ObmeLia.Controller.ClubSquads.Entry;

namespace ObmeLia.View
{
    /// <summary>
    /// A country box followed by a club box. The club box holds the Entry objects themselves.
    /// Picked is raised only when the user selects a club other than the one shown.
    /// </summary>
    internal sealed class ClubSelection
    {
        private readonly ComboBox countryBox;
        private readonly ComboBox clubBox;
        private List<Entry> clubs = new List<Entry>();
        private Entry shown;
        /// <summary>
        /// Set while the boxes are filled in code, so the SelectedIndexChanged they raise is not
        /// taken for a pick.
        /// </summary>
        private bool filling;

        internal event Action<Entry> Picked;

        internal ClubSelection(ComboBox countryBox, ComboBox clubBox)
        {
            this.countryBox = countryBox;
            this.clubBox = clubBox;
            countryBox.SelectedIndexChanged += (s, e) => CountryPicked();
            clubBox.SelectedIndexChanged += (s, e) => ClubPicked();
        }

        /// <summary>
        /// Setting the list offers one country per distinct country of the clubs, in enum order,
        /// and keeps the shown club when it is still in the list.
        /// </summary>
        internal List<Entry> Clubs
        {
            get { return clubs; }
            set
            {
                clubs = value ?? new List<Entry>();
                filling = true;
                try
                {
                    countryBox.Items.Clear();
                    countryBox.Items.AddRange(clubs.Select(c => c.Country).Distinct().OrderBy(c => c).Select(c => (object)new CountryChoice(c)).ToArray());
                }
                finally { filling = false; }
                Show(shown == null ? null : Find(shown.Country, shown.Id));
            }
        }

        internal Entry Find(PlayerEnums.Country country, byte id)
        {
            return clubs.FirstOrDefault(c => c.Is(country, id));
        }

        /// <summary>Selects the club's country and the club without raising Picked; null clears both.</summary>
        internal void Show(Entry club)
        {
            shown = club;
            filling = true;
            try
            {
                countryBox.SelectedItem = club == null ? null : countryBox.Items.Cast<CountryChoice>().FirstOrDefault(c => c.Country == club.Country);
                FillClubBox(club == null ? (PlayerEnums.Country?)null : club.Country);
            }
            finally { filling = false; }
        }

        private void FillClubBox(PlayerEnums.Country? country)
        {
            clubBox.Items.Clear();
            clubBox.Items.AddRange(clubs.Where(c => c.Country == country).OrderBy(c => c.Name).Cast<object>().ToArray());
            clubBox.SelectedItem = shown;
        }

        private void CountryPicked()
        {
            if (filling || !(countryBox.SelectedItem is CountryChoice choice)) return;
            filling = true;
            try
            {
                FillClubBox(choice.Country);
                // A new country selects its first club, so a pick follows right away.
                if (clubBox.SelectedIndex < 0 && clubBox.Items.Count > 0) clubBox.SelectedIndex = 0;
            }
            finally { filling = false; }
            ClubPicked();
        }

        private void ClubPicked()
        {
            if (filling || !(clubBox.SelectedItem is Entry club) || club == shown) return;
            shown = club;
            Picked?.Invoke(club);
        }

        private sealed class CountryChoice
        {
            internal CountryChoice(PlayerEnums.Country country) { Country = country; }
            internal PlayerEnums.Country Country { get; }
            public override string ToString() { return PlayerEnums.GetDescription(Country); }
        }
    }
}
