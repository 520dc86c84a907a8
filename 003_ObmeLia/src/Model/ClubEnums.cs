using System;
using System.ComponentModel;

namespace ObmeLia.Model
{
    /// <summary>
    /// Enums of a club's fields. Where the game's byte values are not known from the code, the
    /// enum says so; its members must then match the values the game stores in that byte.
    /// </summary>
    public static class ClubEnums
    {
        public static string GetDescription(Enum value)
        {
            return PlayerEnums.GetDescription(value);
        }

        /// <summary>Keys of the fields that a club record mirrors (Settings.ClubRecordMirrorOffset).</summary>
        public enum AddressKey
        {
            Jersey,
            FanTurnout,
            FanType,
            Article,
            FanFriendship,
            ArchRival,
            Board,
            Preposition,
            Town,
            MapX,
            MapY,
            Association
        }

        /// <summary>One roof bit per stadium block, A in bit 0 to L in bit 11.</summary>
        public enum Roof : ushort
        {
            None = 0,
            BlockA = 1 << 0,
            BlockB = 1 << 1,
            BlockC = 1 << 2,
            BlockD = 1 << 3,
            BlockE = 1 << 4,
            BlockF = 1 << 5,
            BlockG = 1 << 6,
            BlockH = 1 << 7,
            BlockI = 1 << 8,
            BlockJ = 1 << 9,
            BlockK = 1 << 10,
            BlockL = 1 << 11
        }

        /// <summary>
        /// The 13 colours of JerseyView.Colors, in its order (Weiss = 0). The names are read from
        /// those colours; the numbers follow the palette.
        /// </summary>
        public enum JerseyColor : byte
        {
            [Description("Weiß")] Weiss,
            Rot,
            Gelb,
            Blau,
            [Description("Hellgrün")] Hellgruen,
            [Description("Grün")] Gruen,
            [Description("Türkis")] Tuerkis,
            Hellblau,
            Braun,
            Lila,
            Orange,
            Schwarz,
            Weinrot
        }

        /// <summary>The shirt pattern in the high nibble, in the order of JerseyView's PatternLabels.</summary>
        public enum ShirtPattern : byte
        {
            Neutral,
            [Description("Längsstreifen")] Laengs,
            [Description("Querstreifen")] Quer,
            [Description("Halb/Halb")] HalbHalb,
            Schulter,
            Brustring,
            [Description("Ärmel wie Hose")] AermelWieHose
        }

        /// <summary>
        /// The requirement flags byte of the association. The bits are not known from the code;
        /// they must match the game's flags byte (club +256).
        /// </summary>
        public enum Requirement : byte
        {
            [Description("Zuschauer")] SpectatorLimit = 1 << 0,
            [Description("Schulden")] DebtLimit = 1 << 1,
            [Description("Transferüberschuss")] TransferSurplus = 1 << 2,
            [Description("Transferlimit")] TransferLimit = 1 << 3,
            [Description("Gehälter")] SalaryLimit = 1 << 4
        }

        /// <summary>Stages 1-5 of Club.PublicImageStage (× 10 is the stored value).</summary>
        public enum PublicImage : byte
        {
            [Description("Vollkommen verhasst")] VollkommenVerhasst = 1,
            [Description("Wenig angesehen")] WenigAngesehen = 2,
            Neutral = 3,
            [Description("Recht angesehen")] RechtAngesehen = 4,
            [Description("Sehr beliebt")] SehrBeliebt = 5
        }

        /// <summary>Stages 1-5 of Club.AssociationImage, 1 the worst.</summary>
        public enum AssociationImage : byte
        {
            [Description("Sehr schlecht")] SehrSchlecht = 1,
            Schlecht = 2,
            Neutral = 3,
            Gut = 4,
            [Description("Sehr gut")] SehrGut = 5
        }

        /// <summary>Not known from the code: the values must match the game's display-unit byte.</summary>
        public enum DisplayUnit : byte
        {
            Keine,
            Anzeigetafel,
            [Description("Videowand")] Videowand
        }

        /// <summary>Not known from the code: the values must match the game's field-condition byte.</summary>
        public enum FieldCondition : byte
        {
            [Description("Sehr gut")] SehrGut,
            Gut,
            Mittel,
            Schlecht,
            [Description("Sehr schlecht")] SehrSchlecht
        }

        /// <summary>Not known from the code: the values must match the game's article byte.</summary>
        public enum Article : byte
        {
            [Description("der")] Der,
            [Description("die")] Die,
            [Description("das")] Das
        }

        /// <summary>Not known from the code: the values must match the game's preposition byte.</summary>
        public enum Preposition : byte
        {
            [Description("aus")] Aus,
            [Description("von")] Von,
            [Description("vom")] Vom
        }

        /// <summary>Not known from the code: the values must match the game's fan-turnout byte.</summary>
        public enum FanTurnout : byte
        {
            [Description("Sehr wenige")] SehrWenige,
            Wenige,
            Normal,
            Viele,
            [Description("Sehr viele")] SehrViele
        }

        /// <summary>Not known from the code: the values must match the game's fan-type byte.</summary>
        public enum FanType : byte
        {
            Friedlich,
            Normal,
            Fanatisch,
            Gewaltbereit
        }

        /// <summary>Not known from the code: the values must match the game's board byte.</summary>
        public enum Board : byte
        {
            Geduldig,
            Normal,
            Ungeduldig
        }
    }
}
