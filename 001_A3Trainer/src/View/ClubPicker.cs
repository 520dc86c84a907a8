/*
 * Drives a pair of combo boxes for choosing a club. Fill loads the game's clubs, lists their
 * countries sorted by name, and selects the country and club given as shown; a user's pick then
 * raises Picked with the new key. The filling flag marks changes made in code so that both
 * SelectedIndexChanged handlers ignore them, and Picked fires only for a club other than shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using A3_Trainer.Controller;
using A3_Trainer.Model;
using AnstossTrainer.Shared;
namespace A3_Trainer.View {
sealed class ClubPicker {
internal const int RowHeight = 26;
internal event Action<ClubKey> Picked;
readonly ComboBox countryBox, clubBox;
internal List<ClubKey> Clubs { get; private set; } = new List<ClubKey>();
ClubKey? shown;
/// <summary>
/// True while the boxes are changed in code; both handlers return early while it is set.
/// </summary>
bool filling;
Func<ClubKey, string> clubName = key => key.ToString();

internal
ClubPicker(ComboBox countryBox, ComboBox clubBox) {
    this.countryBox = countryBox; this.clubBox = clubBox;
    countryBox.SelectedIndexChanged += (s, e) => CountryPicked();
    clubBox.SelectedIndexChanged += (s, e) => ClubPicked();
}
internal void PlaceIn(Control page) {
    countryBox.SetBounds(4, 4, 96, 21); clubBox.SetBounds(104, 4, 136, 21);
    page.Controls.AddRange(new Control[] { countryBox, clubBox });
}
internal IEnumerable<ClubChoice> Countries => countryBox.Items.Cast<ClubChoice>();

internal
void Fill(A3Game game, IList<string> countryNames, ClubKey? shown) {
    this.shown = shown; filling = true;
    try {
        countryBox.Items.Clear(); clubBox.Items.Clear();
        Clubs = new List<ClubKey>();
        // With nothing to show, the boxes and Clubs stay empty, and the finally block still resets
        // filling.
        if (shown == null) return;
        clubName = game.ClubName;
        Clubs = game.ReadClubs();
        // Builds one entry per distinct country, named from countryNames when the index is in
        // range and by the number otherwise; e.g. country 7 with five names shows "7".
        countryBox.Items.AddRange((from country in Clubs.Select(key => key.Country).Distinct()
                                  select new ClubChoice(country < countryNames.Count ? countryNames[country] : country.ToString(), new ClubKey(country, 0)))
            .OrderBy(choice => choice.Text, StringComparer.CurrentCulture).Cast<object>().ToArray());
        countryBox.SelectedItem = Countries.FirstOrDefault(choice => choice.Club.Country == shown.Value.Country);
        FillClubBox(shown.Value.Country);
    } finally { filling = false; }
}
internal IEnumerable<ClubChoice> ClubsOf(int country) => Clubs.Where(key => key.Country == country).Select(key => new ClubChoice(clubName(key), key));
void FillClubBox(int country) {
    clubBox.Items.Clear();
    foreach (ClubChoice club in ClubsOf(country)) clubBox.Items.Add(club);
    clubBox.SelectedItem = clubBox.Items.Cast<ClubChoice>().FirstOrDefault(choice => choice.Club.Equals(shown));
}
void CountryPicked() {
    if (filling || !(countryBox.SelectedItem is ClubChoice choice)) return;
    filling = true;
    try {
        FillClubBox(choice.Club.Country);
        // If the shown club isn't in the new country, the first club is selected. ClubPicked runs
        // after filling is reset, so that club is reported through Picked.
        if (clubBox.SelectedIndex < 0 && clubBox.Items.Count > 0) clubBox.SelectedIndex = 0;
    } finally { filling = false; }
    ClubPicked();
}
void ClubPicked() {
    if (filling || !(clubBox.SelectedItem is ClubChoice choice) || choice.Club.Equals(shown)) return;
    shown = choice.Club;
    Picked?.Invoke(choice.Club);
}}
sealed class ClubChoice {
internal ClubChoice(string text, ClubKey club) { Text = text; Club = club; }
internal string Text { get; }
internal ClubKey Club { get; }
public override string ToString() => Text;
}}
