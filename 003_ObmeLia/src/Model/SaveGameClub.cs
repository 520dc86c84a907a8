/*
 * Maps one club record of a loaded save game onto typed properties that a System.ComponentModel
 * property grid can show, grouped by the SaveGameCategory labels. Each getter reads and each
 * setter writes at an offset from the record's base address, which the constructor derives from
 * the record index. The offsets come from fixed constants, from Settings lookups, or from
 * hexadecimal strings moved by a constant shift. Packed fields such as shirt bytes, team skills
 * and the roof mask are split and recombined with bit operations, so a setter changes only its own
 * bits. Stadium block edits go through SetBlock, which recomputes the stored capacity after each
 * change, and StadiumBlocks groups the per-block views by letter for nested display.
 */
using System;
using System.Collections.Generic;
using ObmeLia.Controller;
using ObmeLia.View;

namespace ObmeLia.Model
{
    /// <summary>
    /// The class keeps only the editor and the record index; every property goes through the base
    /// class accessors at an offset, so no field value is cached here.
    /// </summary>
    public sealed class SaveGameClub : SaveGameEntry
    {
        public const int RecordCount = 300;
        /// <summary>
        /// Upper bound on how many player IDs Ids reads from either list, whatever count the record
        /// itself stores.
        /// </summary>
        public const int SquadCapacity = 30;
        /// <summary>
        /// Subtracted in Stadium from a hex offset string, e.g. "81C" becomes 0x81C - 0x330 = 0x4EC
        /// within the record.
        /// </summary>
        private const uint StadiumShift = 0x330;
        /// <summary>
        /// Added in WorkingToRecord to a hex offset string, e.g. "154" becomes 0x154 + 0x50 = 0x1A4
        /// within the record.
        /// </summary>
        private const uint FinanceShift = 0x50;
        private const uint ShortNameOffset = 0x14;
        private const uint ChantOffset = 0x18;
        private const uint FanNameOffset = 0x4A;
        /// <summary>
        /// The squad count here is read as a signed 16-bit value, while the amateur count below is
        /// a single byte.
        /// </summary>
        private const uint SquadCountOffset = 0xDE;
        private const uint SquadOffset = 0x570;
        private const uint AmateurCountOffset = 0x5BD;
        /// <summary>
        /// The amateur list starts at the byte right after its count byte and, like the squad list,
        /// holds 2-byte IDs.
        /// </summary>
        private const uint AmateurOffset = 0x5BE;
        private const uint IdOffset = 0xF4;
        private const uint CountryOffset = 0xF8;
        private const uint RespectOffset = 0x94;
        private const uint Will2WinOffset = 0xA0;
        private const uint SpiritOffset = 0xA2;
        private const uint PressingOffset = 0xA3;
        private const uint OffsideTrapOffset = 0xA4;
        private const uint AntiOffsideTrapOffset = 0xA5;
        /// <summary>
        /// One 16-bit word packing several 3-bit team skills, read and written by Skill and
        /// SetSkill at bit shifts 0, 3, 6 and 12.
        /// </summary>
        private const uint TeamSkillsOffset = 0xA6;
        private const uint TeamCohesionOffset = 0x198;
        private const uint FreeTicketsOffset = 0x5D4;
        private const uint RoadGameSupportOffset = 0x5D6;
        /// <summary>
        /// Used only to look up club names for this club's country.
        /// </summary>
        private readonly SaveGameEditor editor;
        /// <summary>
        /// Base address is RamBegin + ClubRecordTableOffset + recordIndex * ClubRecordStride, so
        /// index 2 starts two strides past the table start.
        /// </summary>
        internal SaveGameClub(SaveGameEditor editor, int recordIndex)
            : base(editor.File, Settings.RamBegin + Settings.ClubRecordTableOffset + (uint)recordIndex * Settings.ClubRecordStride) { this.editor = editor; RecordIndex = recordIndex; }
        /// <summary>
        /// Hidden from the property grid; it identifies the record rather than holding saved data.
        /// </summary>
        [System.ComponentModel.Browsable(false)] public int RecordIndex { get; }
        /// <summary>
        /// A club shows its Name wherever it is turned into text.
        /// </summary>
        public override string ToString() { return Name; }
        internal IDictionary<byte, string> CountryClubNames {
            // Country is read afresh on each access, so the lookup follows the byte currently in
            // the record.
            get { return editor.ClubNames(Country); }
        }

        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("ID"), System.ComponentModel.ReadOnly(true)]
        public byte Id { get { return B(IdOffset); } }
        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("Land"), System.ComponentModel.ReadOnly(true), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public PlayerEnums.Country Country { get { return (PlayerEnums.Country)B(CountryOffset); } }
        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("Name")]
        public string Name {
            // Reads 0x14 = 20 bytes but passes 19 as the write limit; the other text fields follow
            // the same pattern of a limit one below the read width.
            get { return Text(0, 0x14); }
            set { SetText(0, value, 19, "Name"); }
        }
        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("Kürzel")]
        public string ShortName {
            get { return Text(ShortNameOffset, 4); }
            set { SetText(ShortNameOffset, value, 3, "ShortName"); }
        }
        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("Artikel"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.Article Article {
            // The address of this and the other mirror fields comes from
            // Settings.ClubRecordMirrorOffset keyed by AddressKey, not from a constant in this
            // class.
            get { return (ClubEnums.Article)B(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.Article)); }
            set { SetB(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.Article), (byte)value, "Article"); }
        }
        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("Präposition"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.Preposition Preposition {
            get { return (ClubEnums.Preposition)B(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.Preposition)); }
            set { SetB(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.Preposition), (byte)value, "Preposition"); }
        }
        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("Ort")]
        public string Town {
            get { return Text(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.Town), 0x11); }
            set { SetText(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.Town), value, 0x10, "Town"); }
        }
        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("Vorstand"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.Board Board {
            get { return (ClubEnums.Board)B(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.Board)); }
            set { SetB(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.Board), (byte)value, "Board"); }
        }
        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("Saisonziel"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public CoachEnums.SeasonGoal SeasonGoal { get { return (CoachEnums.SeasonGoal)B(Settings.ClubRecordSeasonGoalOffset); } set { SetB(Settings.ClubRecordSeasonGoalOffset, (byte)(ushort)value, "SeasonGoal"); } }
        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("Erzrivale"), System.ComponentModel.TypeConverter(typeof(ClubIdConverter))]
        public byte ArchRivalId {
            get { return B(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.ArchRival)); }
            set { SetB(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.ArchRival), value, "ArchRivalId"); }
        }
        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("Fanfreundschaft"), System.ComponentModel.TypeConverter(typeof(ClubIdConverter))]
        public byte FanFriendshipId {
            get { return B(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.FanFriendship)); }
            set { SetB(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.FanFriendship), value, "FanFriendshipId"); }
        }
        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("Karte X")]
        public short MapX {
            // Signed 16-bit, so map coordinates can be negative.
            get { return I16(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.MapX)); }
            set { SetI16(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.MapX), value, "MapX"); }
        }
        [SaveGameCategory("Verein"), System.ComponentModel.DisplayName("Karte Y")]
        public short MapY {
            get { return I16(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.MapY)); }
            set { SetI16(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.MapY), value, "MapY"); }
        }

        [SaveGameCategory("Fans"), System.ComponentModel.DisplayName("Anfeuerung")]
        public string Chant { get { return Text(ChantOffset, 0x15); } set { SetText(ChantOffset, value, 0x14, "Chant"); } }
        [SaveGameCategory("Fans"), System.ComponentModel.DisplayName("Fanbezeichnung")]
        public string FanName { get { return Text(FanNameOffset, 0x15); } set { SetText(FanNameOffset, value, 0x14, "FanName"); } }
        [SaveGameCategory("Fans"), System.ComponentModel.DisplayName("Fanaufkommen"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.FanTurnout FanTurnout {
            get { return (ClubEnums.FanTurnout)B(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.FanTurnout)); }
            set { SetB(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.FanTurnout), (byte)value, "FanTurnout"); }
        }
        [SaveGameCategory("Fans"), System.ComponentModel.DisplayName("Fantyp"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.FanType FanType {
            get { return (ClubEnums.FanType)B(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.FanType)); }
            set { SetB(Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.FanType), (byte)value, "FanType"); }
        }
        [SaveGameCategory("Fans"), System.ComponentModel.DisplayName("Freikarten")]
        public ushort FreeTickets { get { return U16(FreeTicketsOffset); } set { SetU16(FreeTicketsOffset, value, "FreeTickets"); } }
        [SaveGameCategory("Fans"), System.ComponentModel.DisplayName("Auswärtsfahrten")]
        public ushort RoadGameSupport { get { return U16(RoadGameSupportOffset); } set { SetU16(RoadGameSupportOffset, value, "RoadGameSupport"); } }

        /// <summary>
        /// Two 3-byte kit sets start here: shirt, shorts and socks, set 0 at +0..+2 and set 1 at
        /// +3..+5.
        /// </summary>
        private uint JerseyOffset { get { return Settings.ClubRecordMirrorOffset(ClubEnums.AddressKey.Jersey); } }
        /// <summary>
        /// Colour is the low nibble of the shirt byte; for a byte 0x3A the colour is 0x0A.
        /// </summary>
        private ClubEnums.JerseyColor ShirtColor(int set) { return (ClubEnums.JerseyColor)(B(JerseyOffset + (uint)set * 3) & 0x0F); }
        /// <summary>
        /// Pattern is the high nibble; for 0x3A the pattern is 3.
        /// </summary>
        private ClubEnums.ShirtPattern ShirtPattern(int set) { return (ClubEnums.ShirtPattern)(B(JerseyOffset + (uint)set * 3) >> 4); }
        /// <summary>
        /// Rebuilds the whole shirt byte from both halves, e.g. pattern 2 with colour 5 gives 0x25;
        /// the colour is masked to four bits first.
        /// </summary>
        private void SetShirt(int set, ClubEnums.JerseyColor color, ClubEnums.ShirtPattern pattern, string name) {
            SetB(JerseyOffset + (uint)set * 3, (byte)(((byte)pattern << 4) | ((byte)color & 0x0F)), name);
        }
        [SaveGameCategory("Trikots"), System.ComponentModel.DisplayName("1. Hemd Farbe"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.JerseyColor Shirt1Color { get { return ShirtColor(0); } set { SetShirt(0, value, ShirtPattern(0), "Shirt1Color"); } }
        [SaveGameCategory("Trikots"), System.ComponentModel.DisplayName("1. Hemd Muster"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.ShirtPattern Shirt1Pattern { get { return ShirtPattern(0); } set { SetShirt(0, ShirtColor(0), value, "Shirt1Pattern"); } }
        [SaveGameCategory("Trikots"), System.ComponentModel.DisplayName("1. Hose"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.JerseyColor Shorts1 { get { return (ClubEnums.JerseyColor)B(JerseyOffset + 1); } set { SetB(JerseyOffset + 1, (byte)value, "Shorts1"); } }
        [SaveGameCategory("Trikots"), System.ComponentModel.DisplayName("1. Stutzen"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.JerseyColor Socks1 { get { return (ClubEnums.JerseyColor)B(JerseyOffset + 2); } set { SetB(JerseyOffset + 2, (byte)value, "Socks1"); } }
        [SaveGameCategory("Trikots"), System.ComponentModel.DisplayName("2. Hemd Farbe"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.JerseyColor Shirt2Color { get { return ShirtColor(1); } set { SetShirt(1, value, ShirtPattern(1), "Shirt2Color"); } }
        [SaveGameCategory("Trikots"), System.ComponentModel.DisplayName("2. Hemd Muster"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.ShirtPattern Shirt2Pattern { get { return ShirtPattern(1); } set { SetShirt(1, ShirtColor(1), value, "Shirt2Pattern"); } }
        [SaveGameCategory("Trikots"), System.ComponentModel.DisplayName("2. Hose"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.JerseyColor Shorts2 { get { return (ClubEnums.JerseyColor)B(JerseyOffset + 4); } set { SetB(JerseyOffset + 4, (byte)value, "Shorts2"); } }
        [SaveGameCategory("Trikots"), System.ComponentModel.DisplayName("2. Stutzen"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.JerseyColor Socks2 { get { return (ClubEnums.JerseyColor)B(JerseyOffset + 5); } set { SetB(JerseyOffset + 5, (byte)value, "Socks2"); } }

        [SaveGameCategory("Mannschaft"), System.ComponentModel.DisplayName("Respekt")]
        public byte Respect { get { return B(RespectOffset); } set { SetB(RespectOffset, value, "Respect"); } }
        [SaveGameCategory("Mannschaft"), System.ComponentModel.DisplayName("Siegeswille")]
        public byte Will2Win { get { return B(Will2WinOffset); } set { SetB(Will2WinOffset, value, "Will2Win"); } }
        [SaveGameCategory("Mannschaft"), System.ComponentModel.DisplayName("Moral")]
        public byte Spirit { get { return B(SpiritOffset); } set { SetB(SpiritOffset, value, "Spirit"); } }
        [SaveGameCategory("Mannschaft"), System.ComponentModel.DisplayName("Mannschaftsgefüge")]
        public byte TeamCohesion { get { return B(TeamCohesionOffset); } set { SetB(TeamCohesionOffset, value, "TeamCohesion"); } }
        [System.ComponentModel.Browsable(false)]
        public IList<ushort> SquadIds { get { return Ids(I16(SquadCountOffset), SquadOffset); } }
        [System.ComponentModel.Browsable(false)]
        public IList<ushort> AmateurIds { get { return Ids(B(AmateurCountOffset), AmateurOffset); } }
        /// <summary>
        /// Reads min(count, 30) 2-byte entries, e.g. a count of 35 still reads only 30, and drops
        /// any ID at or above SaveGamePlayer.RecordCount, so the list can be shorter than the
        /// count. A new list is built on each call and changes to it are not written back.
        /// </summary>
        private IList<ushort> Ids(int count, uint offset) {
            List<ushort> ids = new List<ushort>();
            for (int i = 0; i < Math.Min(count, SquadCapacity); i++) {
                ushort item = U16(offset + (uint)i * 2);
                if (item < SaveGamePlayer.RecordCount) { ids.Add(item); }
            }
            return ids;
        }

        [SaveGameCategory("Taktik"), System.ComponentModel.DisplayName("Abseitsfalle")]
        public byte OffsideTrap { get { return B(OffsideTrapOffset); } set { SetB(OffsideTrapOffset, value, "OffsideTrap"); } }
        [SaveGameCategory("Taktik"), System.ComponentModel.DisplayName("Anti-Abseitsfalle")]
        public byte AntiOffsideTrap { get { return B(AntiOffsideTrapOffset); } set { Check(value, 0, 5); SetB(AntiOffsideTrapOffset, value, "AntiOffsideTrap"); } }
        [SaveGameCategory("Taktik"), System.ComponentModel.DisplayName("Pressing")]
        public byte Pressing { get { return B(PressingOffset); } set { Check(value, 0, 5); SetB(PressingOffset, value, "Pressing"); } }
        [SaveGameCategory("Taktik"), System.ComponentModel.DisplayName("Einwürfe")]
        public byte ThrowIns { get { return Skill(6); } set { SetSkill(6, value, "ThrowIns"); } }
        [SaveGameCategory("Taktik"), System.ComponentModel.DisplayName("Freistöße")]
        public byte FreeKicks { get { return Skill(0); } set { SetSkill(0, value, "FreeKicks"); } }
        [SaveGameCategory("Taktik"), System.ComponentModel.DisplayName("Ecken")]
        public byte Corners { get { return Skill(3); } set { SetSkill(3, value, "Corners"); } }
        [SaveGameCategory("Taktik"), System.ComponentModel.DisplayName("Miese Tricks")]
        public byte DirtyTricks { get { return Skill(12); } set { SetSkill(12, value, "DirtyTricks"); } }
        /// <summary>
        /// Shifts the packed word right and keeps three bits, so a skill ranges 0..7; a word of
        /// 0x0028 with shift 3 gives 5.
        /// </summary>
        private byte Skill(int shift) { return (byte)((U16(TeamSkillsOffset) >> shift) & 7); }
        /// <summary>
        /// Clears the three target bits and ORs in the new value: with shift 3, value 5 and a word
        /// of 0xFFFF, 0xFFFF &amp; ~0x38 = 0xFFC7, then | 0x28 gives 0xFFEF. The Check against
        /// Club.MaxTeamSkill runs before this read-modify-write.
        /// </summary>
        private void SetSkill(int shift, byte value, string name) { Check(value, 0, Club.MaxTeamSkill); SetU16(TeamSkillsOffset, (ushort)((U16(TeamSkillsOffset) & ~(7 << shift)) | (value << shift)), name); }

        /// <summary>
        /// Money fields are signed 32-bit values at the shifted offset.
        /// </summary>
        private int Money(string key) { return I32(WorkingToRecord(key)); }
        private void SetMoney(string key, int value, string name) { SetI32(WorkingToRecord(key), value, name); }
        /// <summary>
        /// Parses the string as hex on each call and adds FinanceShift; Convert.ToUInt32 throws
        /// FormatException on a non-hex string.
        /// </summary>
        private static uint WorkingToRecord(string workingHex) { return Convert.ToUInt32(workingHex, 16) + FinanceShift; }
        [SaveGameCategory("Finanzen"), System.ComponentModel.DisplayName("Vermögen")]
        public int Wealth { get { return Money("154"); } set { SetMoney("154", value, "Wealth"); } }
        [SaveGameCategory("Finanzen"), System.ComponentModel.DisplayName("Einnahmen Ligaspiele")]
        public int EarningsLeagueGames { get { return Money("290"); } set { SetMoney("290", value, "EarningsLeagueGames"); } }
        [SaveGameCategory("Finanzen"), System.ComponentModel.DisplayName("Einnahmen Freundschaftsspiele")]
        public int EarningsFriendlyGames { get { return Money("2B8"); } set { SetMoney("2B8", value, "EarningsFriendlyGames"); } }
        [SaveGameCategory("Finanzen"), System.ComponentModel.DisplayName("Einnahmen Werbung")]
        public int EarningsAds { get { return Money("470"); } set { SetMoney("470", value, "EarningsAds"); } }
        [SaveGameCategory("Finanzen"), System.ComponentModel.DisplayName("Sponsorgeld")]
        public int SponsorCash { get { return Money("3C4"); } set { SetMoney("3C4", value, "SponsorCash"); } }
        /// <summary>
        /// Single byte at 0x3BD + 0x50 = 0x40D, unlike the 32-bit money fields around it.
        /// </summary>
        [SaveGameCategory("Finanzen"), System.ComponentModel.DisplayName("Sponsorlaufzeit")]
        public byte SponsorPeriod { get { return B(WorkingToRecord("3BD")); } set { SetB(WorkingToRecord("3BD"), value, "SponsorPeriod"); } }
        [SaveGameCategory("Finanzen"), System.ComponentModel.DisplayName("Zuschusstopf")]
        public int GrantPot { get { return Money("3B8"); } set { SetMoney("3B8", value, "GrantPot"); } }
        /// <summary>
        /// Signed 16-bit value at 0x3B4 + 0x50 = 0x404.
        /// </summary>
        [SaveGameCategory("Finanzen"), System.ComponentModel.DisplayName("Zuschussrate")]
        public short GrantRate { get { return I16(WorkingToRecord("3B4")); } set { SetI16(WorkingToRecord("3B4"), value, "GrantRate"); } }

        /// <summary>
        /// Parses the hex string and subtracts StadiumShift; being unsigned, a string below 0x330
        /// would wrap around, and every string used here is above it.
        /// </summary>
        private static uint Stadium(string workingHex) { return Convert.ToUInt32(workingHex, 16) - StadiumShift; }
        [SaveGameCategory("Stadion"), System.ComponentModel.DisplayName("Stadionname")]
        public string StadiumName { get { return Text(Stadium("81C"), 0x1D); } set { SetText(Stadium("81C"), value, 0x1C, "StadiumName"); } }
        /// <summary>
        /// Read-only in the grid; the stored value is rewritten only by SetBlock.
        /// </summary>
        [SaveGameCategory("Stadion"), System.ComponentModel.DisplayName("Kapazität"), System.ComponentModel.ReadOnly(true)]
        public int Capacity { get { return I32(Stadium("850")); } }
        /// <summary>
        /// A new wrapper on each read; it holds only a reference to this club.
        /// </summary>
        [SaveGameCategory("Stadion"), System.ComponentModel.DisplayName("Blöcke"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public StadiumBlocks Blocks { get { return new StadiumBlocks(this); } }
        [SaveGameCategory("Stadion"), System.ComponentModel.DisplayName("Anzeigetafel"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.DisplayUnit DisplayUnit { get { return (ClubEnums.DisplayUnit)B(Stadium("896")); } set { SetB(Stadium("896"), (byte)value, "DisplayUnit"); } }
        [SaveGameCategory("Stadion"), System.ComponentModel.DisplayName("Rasen"), System.ComponentModel.TypeConverter(typeof(DescriptionEnumConverter))]
        public ClubEnums.FieldCondition FieldCondition { get { return (ClubEnums.FieldCondition)B(Stadium("89B")); } set { SetB(Stadium("89B"), (byte)value, "FieldCondition"); } }
        /// <summary>
        /// Any nonzero byte reads as true; the setter always writes 1 or 0, and the three flags
        /// below work the same way.
        /// </summary>
        [SaveGameCategory("Stadion"), System.ComponentModel.DisplayName("Flutlicht"), System.ComponentModel.TypeConverter(typeof(YesNoConverter))]
        public bool HasFloodLight { get { return B(Stadium("897")) != 0; } set { SetB(Stadium("897"), (byte)(value ? 1 : 0), "HasFloodLight"); } }
        [SaveGameCategory("Stadion"), System.ComponentModel.DisplayName("Rasenheizung"), System.ComponentModel.TypeConverter(typeof(YesNoConverter))]
        public bool HasGrassHeating { get { return B(Stadium("898")) != 0; } set { SetB(Stadium("898"), (byte)(value ? 1 : 0), "HasGrassHeating"); } }
        [SaveGameCategory("Stadion"), System.ComponentModel.DisplayName("Oberrang"), System.ComponentModel.TypeConverter(typeof(YesNoConverter))]
        public bool HasUpperSeats { get { return B(Stadium("899")) != 0; } set { SetB(Stadium("899"), (byte)(value ? 1 : 0), "HasUpperSeats"); } }
        [SaveGameCategory("Stadion"), System.ComponentModel.DisplayName("Laufbahn"), System.ComponentModel.TypeConverter(typeof(YesNoConverter))]
        public bool HasRunningTrack { get { return B(Stadium("89A")) != 0; } set { SetB(Stadium("89A"), (byte)(value ? 1 : 0), "HasRunningTrack"); } }
        /// <summary>
        /// Two bytes per block, so block 3 sits at Stadium("854") + 6; the seat table below is laid
        /// out the same way.
        /// </summary>
        internal short BlockStandings(int block) { return I16(Stadium("854") + (uint)block * 2); }
        internal short BlockSeats(int block) { return I16(Stadium("86C") + (uint)block * 2); }
        /// <summary>
        /// One byte per block.
        /// </summary>
        internal byte BlockWeeks(int block) { return B(Stadium("884") + (uint)block); }
        /// <summary>
        /// Roof flags share one 16-bit mask, bit n for block n.
        /// </summary>
        internal bool BlockRoof(int block) { return (U16(Stadium("890")) & (1 << block)) != 0; }
        /// <summary>
        /// Each non-null argument is written and each null one is left as it is, so a call with
        /// only nulls just recomputes capacity. Writes go straight to File at Address + offset
        /// rather than through the named setter helpers.
        /// </summary>
        internal void SetBlock(int block, short? standings, short? seats = null, byte? weeks = null, bool? roof = null) {
            if (standings != null) { File.WriteInt16(Address + Stadium("854") + (uint)block * 2, standings.Value); }
            if (seats != null) { File.WriteInt16(Address + Stadium("86C") + (uint)block * 2, seats.Value); }
            if (weeks != null) { File.WriteByte(Address + Stadium("884") + (uint)block, weeks.Value); }
            if (roof != null) {
                ushort value = U16(Stadium("890"));
                // Sets or clears bit block: a mask of 0x0005 with roof true on block 1 becomes
                // 0x0007, and roof false on block 0 turns 0x0005 into 0x0004.
                value = roof.Value ? (ushort)(value | (1 << block)) : (ushort)(value & ~(1 << block));
                File.WriteUInt16(Address + Stadium("890"), value);
            }
            // Runs after the writes so the sum sees the new values. Only blocks whose week byte is
            // zero count, e.g. a block with 1000 standings and 500 seats adds 1500 while a block
            // with weeks 3 adds nothing.
            int capacity = 0;
            for (int i = 0; i < Club.BlockCount; i++) {
                if (BlockWeeks(i) == 0) { capacity += BlockStandings(i) + BlockSeats(i); }
            }
            File.WriteInt32(Address + Stadium("850"), capacity);
            // Raised here because the direct File writes above pass no property name to any
            // helper.
            OnPropertyChanged("Blocks");
            OnPropertyChanged("Capacity");
        }
    }

    /// <summary>
    /// Groups the per-block views for the grid; it holds only the club reference, and each lettered
    /// property A to L maps to block index 0 to 11.
    /// </summary>
    public sealed class StadiumBlocks
    {
        private readonly SaveGameClub club;
        internal StadiumBlocks(SaveGameClub club) { this.club = club; }
        /// <summary>
        /// Text shown for the collapsed Blocks row, built from Club.BlockCount.
        /// </summary>
        public override string ToString() { return string.Format("{0} Blöcke", Club.BlockCount); }
        /// <summary>
        /// Builds a new StadiumBlock on each access, bound to the club and the given index.
        /// </summary>
        private StadiumBlock Get(int block) { return new StadiumBlock(club, block); }
        [System.ComponentModel.DisplayName("Block A"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))] public StadiumBlock A { get { return Get(0); } }
        [System.ComponentModel.DisplayName("Block B"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))] public StadiumBlock B { get { return Get(1); } }
        [System.ComponentModel.DisplayName("Block C"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))] public StadiumBlock C { get { return Get(2); } }
        [System.ComponentModel.DisplayName("Block D"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))] public StadiumBlock D { get { return Get(3); } }
        [System.ComponentModel.DisplayName("Block E"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))] public StadiumBlock E { get { return Get(4); } }
        [System.ComponentModel.DisplayName("Block F"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))] public StadiumBlock F { get { return Get(5); } }
        [System.ComponentModel.DisplayName("Block G"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))] public StadiumBlock G { get { return Get(6); } }
        [System.ComponentModel.DisplayName("Block H"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))] public StadiumBlock H { get { return Get(7); } }
        [System.ComponentModel.DisplayName("Block I"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))] public StadiumBlock I { get { return Get(8); } }
        [System.ComponentModel.DisplayName("Block J"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))] public StadiumBlock J { get { return Get(9); } }
        [System.ComponentModel.DisplayName("Block K"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))] public StadiumBlock K { get { return Get(10); } }
        [System.ComponentModel.DisplayName("Block L"), System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))] public StadiumBlock L { get { return Get(11); } }
    }
}
