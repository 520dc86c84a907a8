/*
 * Exposes a loaded save game to a property grid as editable objects whose properties read and
 * write the file object on every access instead of keeping copies. SaveGameCoach works out every
 * field address from its trainer's record base plus offsets taken from the coach presets.
 * Competency and image values sit in separate tables. The stock and stadium wrappers keep only a
 * back-reference and an index, so their setters go through the same file helpers and raise change
 * notifications on the owning entry. SaveGameOverview shows read-only file and calendar data, and
 * ClubIdConverter turns stored club ids into names and back for the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ObmeLia.Controller;
using ObmeLia.View;

namespace ObmeLia.Model;

/// <summary>
/// One building block of a club's stadium.
/// </summary>
public sealed class StadiumBlock
{
    /// <summary>
    /// Owning club; every property forwards to it with this block's index, so the block holds no
    /// data of its own.
    /// </summary>
    private readonly SaveGameClub club;
    private readonly int block;

    internal StadiumBlock(SaveGameClub club, int block)
    {
        this.club = club;
        this.block = block;
    }

    /// <summary>
    /// Total places are standings plus seats; the two shorts add as int, so 30000 + 10000 shows
    /// 40000 without wrapping.
    /// </summary>
    public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{0} Plätze", Standings + Seats);

    [DisplayName("Stehplätze")]
    public short Standings
    {
        get => this.club.BlockStandings(block);
        set
        {
            // A short can never exceed short.MaxValue, so only negative values are rejected here.
            SaveGameEntry.Check(value, 0, short.MaxValue);
            this.club.SetBlock(block, value);
        }
    }

    [DisplayName("Sitzplätze")]
    public short Seats
    {
        get => this.club.BlockSeats(block);
        set
        {
            SaveGameEntry.Check(value, 0, short.MaxValue);
            // Seats are the second SetBlock argument, so null is passed for standings; Weeks and
            // Roof follow the same pattern with more leading nulls.
            this.club.SetBlock(block, null, value);
        }
    }

    [DisplayName("Bauzeit (Wochen)")]
    public byte Weeks
    {
        get => this.club.BlockWeeks(block);
        set => this.club.SetBlock(block, null, null, value);
    }

    [DisplayName("Überdacht")]
    [TypeConverter(typeof(YesNoConverter))]
    public bool Roof
    {
        get => this.club.BlockRoof(block);
        set => this.club.SetBlock(block, null, null, null, value);
    }
}

/// <summary>
/// One trainer of the save-game file, backed by the game's trainer records
/// (<see cref="Settings.CoachRecordTableOffset"/>) and the competency and image tables.
/// </summary>
public sealed class SaveGameCoach : SaveGameEntry
{
    /// Base of the coach address presets; fields are relative to it.
    private const uint PresetBase = 215808;

    /// Distance between two stock slots.
    private const int StockStride = 16;

    /// <summary>
    /// All competency keys in declaration order; the count is the row width of the competency
    /// table, so adding a key shifts every level's row.
    /// </summary>
    private static readonly CoachEnums.CompetencyKey[] CompetencyOrder = (CoachEnums.CompetencyKey[])Enum.GetValues(typeof(CoachEnums.CompetencyKey));

    private readonly SaveGameEditor editor;

    /// First competency entry: one row per level, one 16-bit entry per
    /// <see cref="CoachEnums.CompetencyKey"/>.
    private readonly uint competencyAddress;

    private readonly uint imageAddress;

    /// <summary>
    /// The entry base is the trainer's record, id times CoachRecordStride past the table start; the
    /// competency and image tables are indexed with CoachCompetencyRecordStride.
    /// </summary>
    internal SaveGameCoach(SaveGameEditor editor, int id)
        : base(editor.File, Settings.RamBegin + Settings.CoachRecordTableOffset + ((uint)id * Settings.CoachRecordStride))
    {
        this.editor = editor;
        MitspielerId = id;
        competencyAddress = Settings.RamBegin + Settings.CoachCompetencyRecordOffset + ((uint)id * Settings.CoachCompetencyRecordStride);
        imageAddress = Settings.RamBegin + Settings.CoachImageRecordOffset + ((uint)id * Settings.CoachCompetencyRecordStride);
    }

    /// The trainer id.
    [Browsable(false)]
    public int MitspielerId { get; }

    /// <summary>
    /// Turns a preset into an offset from the entry base by parsing the preset string as
    /// hexadecimal and subtracting PresetBase, so a preset of PresetBase plus 0x10 yields 0x10.
    /// </summary>
    private static uint Field(CoachEnums.AddressKey key) => Convert.ToUInt32(AddressPresets.COACH[key], 16) - PresetBase;

    public override string ToString()
    {
        // Trim keeps a lone first or last name from showing a stray space; when both are empty the
        // id is shown instead, e.g. Manager 3.
        var name = (this.Firstname + " " + this.Lastname).Trim();
        return name.Length > 0 ? name : string.Format(CultureInfo.CurrentCulture, "Manager {0}", this.MitspielerId);
    }

    [SaveGameCategory("Person")]
    [DisplayName("Vorname")]
    public string Firstname
    {
        // The read width is 10 bytes while the setter passes 9 as its limit; the last name uses 16
        // and 15 in the same way.
        get => Text(Field(CoachEnums.AddressKey.FIRSTNAME), Coach.FirstnameSize);

        set => SetText(Field(CoachEnums.AddressKey.FIRSTNAME), value, 9, nameof(this.Firstname));
    }

    [SaveGameCategory("Person")]
    [DisplayName("Nachname")]
    public string Lastname
    {
        get => Text(Field(CoachEnums.AddressKey.LAST_NAME), Coach.LastnameSize);

        set => SetText(Field(CoachEnums.AddressKey.LAST_NAME), value, 15, nameof(this.Lastname));
    }

    [SaveGameCategory("Person")]
    [DisplayName("Alter")]
    public byte Age
    {
        get => B(Field(CoachEnums.AddressKey.AGE));

        set => SetB(Field(CoachEnums.AddressKey.AGE), value, nameof(this.Age));
    }

    [SaveGameCategory("Person")]
    [DisplayName("Trainerstufe")]
    public byte Level
    {
        get => B(Field(CoachEnums.AddressKey.LEVEL));

        set
        {
            // Level also picks the competency row, so changing it switches which values the
            // competency properties show.
            Check(value, Coach.MinLevel, Coach.MaxLevel);
            SetB(Field(CoachEnums.AddressKey.LEVEL), value, nameof(this.Level));
        }
    }

    [SaveGameCategory("Person")]
    [DisplayName("Schwierigkeitsgrad")]
    [TypeConverter(typeof(DescriptionEnumConverter))]
    public CoachEnums.Difficulty Difficulty
    {
        get => (CoachEnums.Difficulty)B(Field(CoachEnums.AddressKey.DIFFICULTY));

        set => SetB(Field(CoachEnums.AddressKey.DIFFICULTY), (byte)value, nameof(this.Difficulty));
    }

    [SaveGameCategory("Person")]
    [DisplayName("Image")]
    [TypeConverter(typeof(DescriptionEnumConverter))]
    public CoachEnums.ManagerImage Image
    {
        // Image is a 16-bit value in its own table, not in the trainer record, so it skips Field
        // and raises the notification itself.
        get => (CoachEnums.ManagerImage)this.File.ReadUInt16(imageAddress);

        set
        {
            this.File.WriteUInt16(imageAddress, (ushort)value);
            OnPropertyChanged(nameof(this.Image));
        }
    }

    [SaveGameCategory("Person")]
    [DisplayName("Privatvermögen")]
    public int Wealth
    {
        get => I32(Field(CoachEnums.AddressKey.WEALTH));

        set => SetI32(Field(CoachEnums.AddressKey.WEALTH), value, nameof(this.Wealth));
    }

    [SaveGameCategory("Person")]
    [DisplayName("Spiele")]
    public ushort Games
    {
        get => U16(Field(CoachEnums.AddressKey.GAMES));

        set => SetU16(Field(CoachEnums.AddressKey.GAMES), value, nameof(this.Games));
    }

    [SaveGameCategory("Person")]
    [DisplayName("Siege")]
    public ushort Wins
    {
        get => U16(Field(CoachEnums.AddressKey.WINS));

        set => SetU16(Field(CoachEnums.AddressKey.WINS), value, nameof(this.Wins));
    }

    [SaveGameCategory("Verein")]
    [DisplayName("Aktueller Verein")]
    [ReadOnly(true)]
    public string CurrentClub => this.editor.ClubName((PlayerEnums.Country)B(Field(CoachEnums.AddressKey.COUNTRY)), B(Field(CoachEnums.AddressKey.CLUB)));

    [SaveGameCategory("Verein")]
    [DisplayName("Verein nächste Saison")]
    [ReadOnly(true)]
    public string NextClub => this.editor.ClubName((PlayerEnums.Country)B(Field(CoachEnums.AddressKey.COUNTRY_NEXT_SEASON)), B(Field(CoachEnums.AddressKey.CLUB_NEXT_SEASON)));

    [SaveGameCategory("Vertrag")]
    [DisplayName("Gehalt")]
    public int Salary
    {
        get => I32(Field(CoachEnums.AddressKey.SALARY));

        set => SetI32(Field(CoachEnums.AddressKey.SALARY), value, nameof(this.Salary));
    }

    [SaveGameCategory("Vertrag")]
    [DisplayName("Punktprämie")]
    public int PointBonus
    {
        get => I32(Field(CoachEnums.AddressKey.POINT_BONUS));

        set => SetI32(Field(CoachEnums.AddressKey.POINT_BONUS), value, nameof(this.PointBonus));
    }

    [SaveGameCategory("Vertrag")]
    [DisplayName("Prämie je Pokalrunde")]
    public int CupRoundBonus
    {
        get => I32(Field(CoachEnums.AddressKey.PER_TROPHY_ROUND));

        set => SetI32(Field(CoachEnums.AddressKey.PER_TROPHY_ROUND), value, nameof(this.CupRoundBonus));
    }

    [SaveGameCategory("Vertrag")]
    [DisplayName("Titelprämie")]
    public int TitleBonus
    {
        get => I32(Field(CoachEnums.AddressKey.PER_TITLE));

        set => SetI32(Field(CoachEnums.AddressKey.PER_TITLE), value, nameof(this.TitleBonus));
    }

    [SaveGameCategory("Vertrag")]
    [DisplayName("Prämie Saisonziel")]
    public int SeasonGoalBonus
    {
        get => I32(Field(CoachEnums.AddressKey.ACHIEVED_BONUS));

        set => SetI32(Field(CoachEnums.AddressKey.ACHIEVED_BONUS), value, nameof(this.SeasonGoalBonus));
    }

    [SaveGameCategory("Vertrag")]
    [DisplayName("Saisonziel")]
    [TypeConverter(typeof(DescriptionEnumConverter))]
    public CoachEnums.SeasonGoal SeasonGoal
    {
        get => (CoachEnums.SeasonGoal)U16(Field(CoachEnums.AddressKey.SEASON_GOAL));

        set => SetU16(Field(CoachEnums.AddressKey.SEASON_GOAL), (ushort)value, nameof(this.SeasonGoal));
    }

    [SaveGameCategory("Vertrag")]
    [DisplayName("Restlaufzeit (Jahre)")]
    public ushort ContractYearsLeft
    {
        get => U16(Field(CoachEnums.AddressKey.CONTRACT_DURATION));

        set => SetU16(Field(CoachEnums.AddressKey.CONTRACT_DURATION), value, nameof(this.ContractYearsLeft));
    }

    [SaveGameCategory("Vertrag")]
    [DisplayName("Verlängerungsoption")]
    [TypeConverter(typeof(YesNoConverter))]
    public bool HasExtensionOption
    {
        get => U16(Field(CoachEnums.AddressKey.EXTEND_OPTION)) != 0;

        // Turning the option on keeps an already nonzero stored word and writes 1 only when it was
        // 0, so a stored 3 stays 3; turning it off writes 0.
        set => SetU16(Field(CoachEnums.AddressKey.EXTEND_OPTION), value
            ? U16(Field(CoachEnums.AddressKey.EXTEND_OPTION)) != 0 ? U16(Field(CoachEnums.AddressKey.EXTEND_OPTION)) : (ushort)1
            : (ushort)0, nameof(this.HasExtensionOption));
    }

    /// <summary>Stored as the base before the bonus (see <see cref="BoardTrustBonus"/>).</summary>
    [SaveGameCategory("Vertrag")]
    [DisplayName("Vertrauen des Vorstandes")]
    public byte BoardTrust
    {
        // Coach works out the shown value from the stored signed 16-bit base and the summed bonus
        // counters.
        get => Coach.EffectiveBoardTrust(I16(Field(CoachEnums.AddressKey.TRUST)), this.BoardTrustBonus);

        set
        {
            Check(value, 0, Coach.MaxBoardTrust);
            // The chosen value is turned back into a base for the current bonus, so only the base
            // is written and the bonus bytes stay as they are.
            SetI16(Field(CoachEnums.AddressKey.TRUST), Coach.BoardTrustBaseFor(value, this.BoardTrustBonus), nameof(this.BoardTrust));
        }
    }

    /// <summary>The four bonus counters, summed.</summary>
    private int BoardTrustBonus
    {
        get
        {
            var start = Field(CoachEnums.AddressKey.TRUST_BONUS);
            // The first two counters are read unsigned and the last two as signed bytes, so bytes
            // 5, 3, 0xFE and 0x01 sum to 5 + 3 - 2 + 1 = 7.
            return B(start) + B(start + 1) + (sbyte)B(start + 2) + (sbyte)B(start + 3);
        }
    }

    [SaveGameCategory("Vertrag")]
    [DisplayName("Ausstiegsklausel")]
    [TypeConverter(typeof(YesNoConverter))]
    public bool HasReleaseClause
    {
        // Any nonzero byte counts as yes; the setter writes only 1 or 0.
        get => B(Field(CoachEnums.AddressKey.RELEASE_CLAUSE)) != 0;

        set => SetB(Field(CoachEnums.AddressKey.RELEASE_CLAUSE), value ? (byte)1 : (byte)0, nameof(this.HasReleaseClause));
    }

    [SaveGameCategory("Vertrag")]
    [DisplayName("Fahrzeug")]
    [TypeConverter(typeof(DescriptionEnumConverter))]
    public CoachEnums.VehiclePerk Vehicle
    {
        // Round-tripped through Coach so the stored word cannot drift from that class's layout.
        get => new Coach { Perks = this.Perks }.Vehicle;

        set
        {
            // Coach is seeded with the stored perk word and only its Vehicle is changed, then the
            // whole word is written back, so the rest of the word is carried over as Coach
            // rebuilds it.
            var coach = new Coach { Perks = this.Perks };
            coach.Vehicle = value;
            SetU16(Field(CoachEnums.AddressKey.PERKS), coach.Perks, nameof(this.Vehicle));
        }
    }

    [SaveGameCategory("Vertrag")]
    [DisplayName("Wohnung")]
    [TypeConverter(typeof(DescriptionEnumConverter))]
    public CoachEnums.HousingPerk Housing
    {
        get => new Coach { Perks = this.Perks }.Housing;

        set
        {
            // Same round trip as Vehicle, changing only Housing before the whole perk word is
            // written back.
            var coach = new Coach { Perks = this.Perks };
            coach.Housing = value;
            SetU16(Field(CoachEnums.AddressKey.PERKS), coach.Perks, nameof(this.Housing));
        }
    }

    /// <summary>
    /// The shared perk word is read fresh on every access, so vehicle and housing edits always
    /// start from the latest stored value.
    /// </summary>
    private ushort Perks => U16(Field(CoachEnums.AddressKey.PERKS));

    /// Address of one competency of the current level.
    private uint CompetencyAt(int index) => competencyAddress + ((uint)((this.Level * CompetencyOrder.Length) + index) * 2);

    /// <summary>
    /// Entries are 16-bit, so CompetencyAt gives competencyAddress + (Level × key count + index) ×
    /// 2; with six keys, level 2 and index 3 land 30 bytes in.
    /// </summary>
    private ushort GetCompetency(int index) => this.File.ReadUInt16(CompetencyAt(index));

    private void SetCompetency(int index, ushort value, string name)
    {
        // Competency entries lie outside the trainer record, so they are written straight to the
        // file and the notification carries the caller's property name.
        this.File.WriteUInt16(CompetencyAt(index), value);
        OnPropertyChanged(name);
    }

    [SaveGameCategory("Kompetenzen (aktuelle Stufe)")]
    [DisplayName("Verhandlungsgeschick")]
    public ushort Negotiation
    {
        get => GetCompetency(0);

        set => SetCompetency(0, value, nameof(this.Negotiation));
    }

    [SaveGameCategory("Kompetenzen (aktuelle Stufe)")]
    [DisplayName("Motivationsfähigkeit")]
    public ushort Motivation
    {
        get => GetCompetency(1);

        set => SetCompetency(1, value, nameof(this.Motivation));
    }

    [SaveGameCategory("Kompetenzen (aktuelle Stufe)")]
    [DisplayName("Trainingsgestaltung")]
    public ushort Training
    {
        get => GetCompetency(2);

        set => SetCompetency(2, value, nameof(this.Training));
    }

    [SaveGameCategory("Kompetenzen (aktuelle Stufe)")]
    [DisplayName("Autorität")]
    public ushort Authority
    {
        get => GetCompetency(3);

        set => SetCompetency(3, value, nameof(this.Authority));
    }

    [SaveGameCategory("Kompetenzen (aktuelle Stufe)")]
    [DisplayName("Fremdsprachenkenntnisse")]
    public ushort Languages
    {
        get => GetCompetency(4);

        set => SetCompetency(4, value, nameof(this.Languages));
    }

    [SaveGameCategory("Kompetenzen (aktuelle Stufe)")]
    [DisplayName("Ausstrahlung")]
    public ushort Charisma
    {
        get => GetCompetency(5);

        set => SetCompetency(5, value, nameof(this.Charisma));
    }

    /// <summary>
    /// A new wrapper is built on every read; it holds only this trainer, so the values always come
    /// from the file.
    /// </summary>
    [SaveGameCategory("Aktien")]
    [DisplayName("Aktien")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public SaveGameStocks Stocks => new(this);

    /// Address of one of the six stock slots.
    internal uint StockField(CoachEnums.AddressKey key, int slot) => Field(key) + (uint)(slot * StockStride);

    /// <summary>
    /// Each slot has its own country and club bytes, StockStride bytes apart, so slot 2 sits 32
    /// bytes past slot 0; the editor resolves the pair to a name.
    /// </summary>
    internal string StockClub(int slot) => this.editor.ClubName((PlayerEnums.Country)B(StockField(CoachEnums.AddressKey.STOCK_COUNTRY, slot)), B(StockField(CoachEnums.AddressKey.STOCK_CLUB, slot)));
}

/// <summary>The six stock slots; each one expands to its own editable page.</summary>
public sealed class SaveGameStocks
{
    private readonly SaveGameCoach coach;

    internal SaveGameStocks(SaveGameCoach coach) => this.coach = coach;

    /// <summary>
    /// Always reports six places, whatever the slots hold.
    /// </summary>
    public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{0} Plätze", Coach.MaxStocks);

    /// <summary>
    /// Slot indices 0 to 5 back Stock1 to Stock6; each access creates a new view on the same
    /// trainer.
    /// </summary>
    private SaveGameStock Get(int slot) => new(this.coach, slot);

    [DisplayName("Aktie 1")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public SaveGameStock Stock1 => Get(0);

    [DisplayName("Aktie 2")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public SaveGameStock Stock2 => Get(1);

    [DisplayName("Aktie 3")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public SaveGameStock Stock3 => Get(2);

    [DisplayName("Aktie 4")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public SaveGameStock Stock4 => Get(3);

    [DisplayName("Aktie 5")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public SaveGameStock Stock5 => Get(4);

    [DisplayName("Aktie 6")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public SaveGameStock Stock6 => Get(5);
}

/// One stock slot of a trainer.
public sealed class SaveGameStock
{
    private readonly SaveGameCoach coach;
    private readonly int slot;

    internal SaveGameStock(SaveGameCoach coach, int slot)
    {
        this.coach = coach;
        this.slot = slot;
    }

    /// <summary>
    /// A slot with zero shares is shown as a dash; otherwise as count and club, e.g. 250 x the club
    /// name.
    /// </summary>
    public override string ToString() => this.Shares != 0
        ? string.Format(CultureInfo.CurrentCulture, "{0} x {1}", this.Shares, this.Club)
        : "-";

    [DisplayName("Verein")]
    [ReadOnly(true)]
    public string Club => coach.StockClub(slot);

    [DisplayName("Anteile")]
    public int Shares
    {
        get => coach.I32(coach.StockField(CoachEnums.AddressKey.STOCK_SHARES, slot));

        // The change is raised on the trainer under the Stocks name, so the grid refreshes the
        // whole stocks property rather than the nested slot.
        set => coach.SetI32(coach.StockField(CoachEnums.AddressKey.STOCK_SHARES, slot), value, nameof(SaveGameCoach.Stocks));
    }

    [DisplayName("Kaufkurs")]
    public ushort Price
    {
        get => coach.U16(coach.StockField(CoachEnums.AddressKey.STOCK_PRICE, slot));

        set => coach.SetU16(coach.StockField(CoachEnums.AddressKey.STOCK_PRICE, slot), value, nameof(SaveGameCoach.Stocks));
    }
}

/// <summary>
/// The read-only top page of a save game: where the game is and what the file holds.
/// </summary>
public sealed class SaveGameOverview : SaveGameEntry
{
    private readonly SaveGameCalendar calendar;

    /// <summary>
    /// Calendar, main country and file path are taken once from the editor; the trainer and name
    /// counts are read from the file on each access.
    /// </summary>
    internal SaveGameOverview(SaveGameEditor editor)
        : base(editor.File, Settings.RamBegin)
    {
        this.calendar = editor.Calendar;
        this.MainCountry = editor.MainCountry;
        this.FilePath = editor.File.Path;
    }

    public override string ToString() => "Spielstand";

    [SaveGameCategory("Spielstand")]
    [DisplayName("Datei")]
    [ReadOnly(true)]
    public string FilePath { get; }

    /// <summary>
    /// Shows the full date as dd.MM.yyyy when the calendar has one, otherwise only the year.
    /// </summary>
    [SaveGameCategory("Spielstand")]
    [DisplayName("Datum")]
    [ReadOnly(true)]
    public string Date => this.calendar.Today?.ToString("dd.MM.yyyy") ?? this.calendar.Year.ToString();

    [SaveGameCategory("Spielstand")]
    [DisplayName("Kalenderjahr")]
    [ReadOnly(true)]
    public short CalendarYear => this.calendar.StartYear;

    [SaveGameCategory("Spielstand")]
    [DisplayName("Hauptland")]
    [ReadOnly(true)]
    [TypeConverter(typeof(DescriptionEnumConverter))]
    public PlayerEnums.Country MainCountry { get; }

    /// <summary>
    /// Active trainer count, read as a signed 16-bit value at a fixed offset from RamBegin.
    /// </summary>
    [SaveGameCategory("Spielstand")]
    [DisplayName("Mitspieler")]
    [ReadOnly(true)]
    public short Trainers => File.ReadInt16(Settings.RamBegin + Settings.ActiveTrainerCountOffset);

    [SaveGameCategory("Spielstand")]
    [DisplayName("Namen im Namensbestand")]
    [ReadOnly(true)]
    public int Names => File.NameCount;
}

/// <summary>
/// Lets the user pick a club with its full name while the value stays the id the game stores.
/// </summary>
public sealed class ClubIdConverter : TypeConverter
{
    /// <summary>
    /// Club names come from the SaveGameClub being edited; with no context or another instance type
    /// the map is empty, so no values are offered and only numeric ids convert.
    /// </summary>
    private static IDictionary<byte, string> Names(ITypeDescriptorContext? context)
        => (context?.Instance as SaveGameClub)?.CountryClubNames ?? new Dictionary<byte, string>();

    public override bool GetStandardValuesSupported(ITypeDescriptorContext? context) => true;

    /// <summary>
    /// Exclusive makes the grid offer a drop-down list only, with no free text.
    /// </summary>
    public override bool GetStandardValuesExclusive(ITypeDescriptorContext? context) => true;

    /// <summary>
    /// Names are sorted by current-culture comparison, but the list holds the ids, which the grid
    /// displays through ConvertTo.
    /// </summary>
    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext? context)
        => new(Names(context).OrderBy(c => c.Value, StringComparer.CurrentCulture).Select(c => c.Key).ToList());

    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType) =>
        sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType) =>
        destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type? destinationType)
    {
        if (destinationType == typeof(string) && value is byte id)
        {
            // An id missing from the map is shown as its number, e.g. 200.
            return Names(context).TryGetValue(id, out var name) ? name : id.ToString();
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
    {
        if (value is string text)
        {
            // Names must match exactly, including case; with duplicate names the first one in the
            // map's order wins.
            foreach (var club in Names(context))
            {
                if (club.Value == text)
                {
                    return club.Key;
                }
            }

            // Text that names no club is tried as a byte id, so typing 12 picks id 12; anything
            // else raises an ArgumentException.
            return byte.TryParse(text, out var id) ? id : throw new ArgumentException($"Kein Verein \"{text}\".");
        }

        return base.ConvertFrom(context, culture, value);
    }
}
