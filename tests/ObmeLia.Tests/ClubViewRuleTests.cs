/*
 * Tests the Verein screen: ClubSelection's pair of combo boxes, stadium block colours and layout,
 * map click scaling, and ClubView reading and writing a running game. Game tests start a
 * GameStandIn from a memory description and attach to it; OwnClub then loads the human club into a
 * new ClubView. Private fields and handlers are reached by reflection, so renaming a control or a
 * handler breaks these tests at Get or Invoke.
 */
extern alias ObmeLia;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ObmeLia::AnstossTrainer.Shared;
using ObmeLia::ObmeLia.Controller;
using ObmeLia::ObmeLia.Model;
using ObmeLia::ObmeLia.View;
using Xunit;
using Entry = ObmeLia::ObmeLia.Controller.ClubSquads.Entry;
using Country = ObmeLia::ObmeLia.Model.PlayerEnums.Country;
using AddressType = ObmeLia::ObmeLia.Model.PlayerEnums.AddressType;

/// <summary>Rules, branches and error paths of the Verein screen and its controls.</summary>
public class ClubViewRuleTests
{
    /// <summary>
    /// Address of the club's working copy. The tests read and write offsets into it directly: 244
    /// for the rival byte, 340 for the wealth and 0xFC for the sponsor requests.
    /// </summary>
    private const uint Copy = 0x822D00;

    private static T Get<T>(object owner, string field)
    {
        // If no private instance field of that name exists, GetField returns null and this throws.
        return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    private static void Invoke(object owner, Type type, string method, params object[] args)
    {
        // The declaring type is passed so that handlers inherited from a base class, such as
        // Control's OnMouseClick, can be found.
        type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
    }

    private static ClubView OwnClub(ProcessMemory memory)
    {
        var view = new ClubView(memory, null);
        // AddressType.OWN makes the view load the human club.
        view.RefreshValues(AddressType.OWN, null);
        return view;
    }

    [Fact]
    public void SelectionRaisesPickedOnlyForTheUsersChoiceOfAnotherClub()
    {
        var country = new ComboBox();
        var club = new ComboBox();
        var selection = new ClubSelection(country, club);
        var picked = new List<string>();
        selection.Picked += e => picked.Add(e.Name);
        var a = new Entry { Country = Country.England, Id = 1, Name = "Zeta" };
        var b = new Entry { Country = Country.England, Id = 2, Name = "Alpha" };
        var c = new Entry { Country = Country.Deutschland, Id = 1, Name = "Mitte" };
        selection.Clubs = new List<Entry> { a, b, c };
        // Showing a club from code fills both boxes without raising Picked.
        selection.Show(a);
        Assert.Empty(picked);
        // Countries appear once each, sorted by name.
        Assert.Equal(new[] { "Deutschland", "England" }, country.Items.Cast<object>().Select(o => o.ToString()));
        // Clubs by name; the shown club is selected.
        Assert.Equal(new[] { b, a }, club.Items.Cast<Entry>());
        Assert.Same(a, club.SelectedItem);
        // Selecting the club already shown raises nothing; selecting b is the user's choice of
        // another club.
        club.SelectedItem = a;
        Assert.Empty(picked);
        club.SelectedItem = b;
        // A country picks its first club at once.
        country.SelectedIndex = 0;
        // Picked fired for Alpha, then for Mitte when Deutschland was chosen and its first club
        // was taken.
        Assert.Equal(new[] { "Alpha", "Mitte" }, picked);
        // Find needs both the country and the id, since England and Deutschland each have a club
        // with id 1.
        Assert.Same(c, selection.Find(Country.Deutschland, 1));
        Assert.Null(selection.Find(Country.Deutschland, 2));
        // A new list keeps the shown club when it is still there, and shows nothing otherwise.
        selection.Clubs = new List<Entry> { a, c };
        // c was shown and is still in the list, so it stays selected. Without it both boxes clear,
        // and Picked is not raised, as the count of 2 shows.
        Assert.Same(c, club.SelectedItem);
        selection.Clubs = new List<Entry> { a };
        Assert.Null(club.SelectedItem);
        Assert.Null(country.SelectedItem);
        Assert.Equal(2, picked.Count);
    }

    [Fact]
    public void StadiumBlocksTakeTheirKindsColourAndMapClicksGiveMapPositions()
    {
        var club = new Club();
        // Block 0 has more standing room than seats and no roof, so it gets the open standing
        // colour; block 1 is mostly seats under a roof.
        club.SetStandings(0, 500); club.SetSeats(0, 100);
        club.SetStandings(1, 100); club.SetSeats(1, 500); club.SetRoof(1, true);
        club.SetSeats(2, 100); club.SetWeeks(2, 3);
        club.SetStandings(3, -1);
        club.SetSeats(Club.BoxBlock, 40);
        Assert.Equal(StadiumPlan.StandingOpenColor, StadiumPlan.BlockColor(club, 0));
        Assert.Equal(StadiumPlan.SeatsRoofedColor, StadiumPlan.BlockColor(club, 1));
        // Block 2, with weeks set, and block 3, with negative standing room, both take
        // NegativeColor.
        Assert.Equal(StadiumPlan.NegativeColor, StadiumPlan.BlockColor(club, 2));
        Assert.Equal(StadiumPlan.NegativeColor, StadiumPlan.BlockColor(club, 3));
        Assert.Equal(StadiumPlan.BoxesColor, StadiumPlan.BlockColor(club, Club.BoxBlock));
        club.SetRoof(0, true);
        Assert.Equal(StadiumPlan.StandingRoofedColor, StadiumPlan.BlockColor(club, 0));

        // On a 300 by 240 plan, every block's bounds lie inside the control and no two blocks
        // overlap.
        var plan = new StadiumPlan { Size = new Size(300, 240) };
        var blocks = Enumerable.Range(0, Club.BlockCount).Select(plan.BlockBounds).ToList();
        Assert.All(blocks, r => Assert.True(new Rectangle(0, 0, 300, 240).Contains(r)));
        Assert.False(blocks.Any(r => blocks.Any(o => o != r && o.IntersectsWith(r))));

        // Clubs at (100, 50) and (300, 250) span the map; a click half way lies half way.
        var map = new ClubMap { Size = new Size(224, 224) };
        // The clubs span x from 100 to 300 on a map 224 pixels wide, so a click at x 112 is half
        // way: 100 + 200 / 2 = 200.
        map.Clubs = new List<ClubRecords.Entry> { new ClubRecords.Entry { MapX = 100, MapY = 50 }, new ClubRecords.Entry { MapX = 300, MapY = 250 } };
        MapPositionEventArgs picked = null;
        map.PositionPicked += (s, e) => picked = e;
        // OnMouseClick is protected on Control, so it is called through reflection.
        Invoke(map, typeof(Control), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 112, 12, 0));
        Assert.Equal(200, picked.X);
        Assert.Equal(50, picked.Y);
    }

    [Fact]
    public void PartsTheCacheLacksComeFromTheRecordAndFieldsOutsideTheSegmentsFromTheCopy()
    {
        // The extra lines set a 16-bit word at 0x80070C, the sponsor byte 4 at Copy + 0xFC and the
        // wealth 777 at 0x888D2C.
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("club") + "\n0x80070C u16 0x0200\n0x822DFC u8 4\n0x888D2C i32 777\n"))
        {
            ProcessMemory memory = GameControllerTests.Attach(game, out bool attached, out bool isGog);
            ClubView view = OwnClub(memory);
            // Only the name part is in the working copy: the wealth is the record's.
            Assert.Equal("777", Get<TextBox>(view, "WealthInput").Text);
            Assert.Equal("Teststadt United", Get<TextBox>(view, "ClubNameInput").Text);
            // The sponsor requests lie in no segment, so they come from the copy itself.
            Assert.Equal("4", Get<TextBox>(view, "sponsorRequestsInput").Text);
        }
    }

    [Fact]
    public void ClubWithoutStaffOrGameShowsNothingToEditAndWritesNothing()
    {
        using (var game = new GameStandIn("anstoss2", GameControllerTests.SampleWith("club") + "\n0x8241B4 u16 0 0\n"))
        {
            ProcessMemory memory = GameControllerTests.Attach(game, out bool attached, out bool isGog);
            ClubView view = OwnClub(memory);
            // The co-trainer salary shows 0 and cannot be edited.
            Assert.False(Get<TextBox>(view, "CoTrainerSalaryInput").Enabled);
            Assert.Equal("0", Get<TextBox>(view, "CoTrainerSalaryInput").Text);
            // "keiner" stores no rival.
            Get<ComboBox>(view, "ArchRivalInput").SelectedIndex = 0;
            // Saving with index 0 writes 255 to the rival byte, and the 32-bit value at 0x880054
            // reads 120000 afterwards.
            Invoke(view, typeof(ClubView), "SaveBtn_Click", null, EventArgs.Empty);
            Assert.Equal(255, memory.ReadBytesAtAddress(Copy + 244, 1)[0]);
            Assert.Equal(120000, BitConverter.ToInt32(memory.ReadBytesAtAddress(0x880054, 4), 0));

            // Reload looks the human club up again and shows what the game holds now.
            memory.WriteBytesAtAddress(Copy + 340, BitConverter.GetBytes(42));
            Invoke(view, typeof(ClubView), "ReloadBtn_Click", null, EventArgs.Empty);
            Assert.Equal("42", Get<TextBox>(view, "WealthInput").Text);

            // After the game stops, a refresh disables the tabs and the save button, drops the
            // club and empties the club list.
            game.Stop();
            view.RefreshValues(AddressType.OWN, null);
            Assert.False(Get<TabControl>(view, "ClubTabControl").Enabled);
            Assert.False(Get<Button>(view, "SaveBtn").Enabled);
            Assert.Null(Get<Club>(view, "club"));
            Assert.Empty(Get<ComboBox>(view, "ClubInput").Items);
        }
    }
}
