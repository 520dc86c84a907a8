/*
 * Byte offsets into the full per-player record. Besides the fields of the compact layout, it
 * covers names, birth date parts, appearance, family data and form. The two layouts place the same
 * field at different offsets: Salary is 0x88 in the compact record and 0x150 here. An offset from
 * one layout therefore cannot be used in the other.
 */
namespace A3_Trainer.Controller
{
    // Field offsets within the full per-player record.
    internal static class RecordOffset
    {
        internal const int Used = 0x20;
        internal const int YouthTeam = 0x32;
        /// <summary>
        /// One byte each and adjacent, like the compact record's 0x06 and 0x07, but stored among
        /// the position bytes near 0x21C.
        /// </summary>
        internal const int ClubCountry = 0x220;
        internal const int ClubNumber = 0x221;

        /// <summary>
        /// Each field here sits exactly 0xC8 past its compact counterpart, for example
        /// ContractFlags at 0x96 + 0xC8 = 0x15E.
        /// </summary>
        internal const int Salary = 0x150;
        internal const int MatchBonus = 0x152;
        internal const int GoalBonus = 0x154;
        internal const int ReleaseClause = 0x156;
        internal const int ContractEnd = 0x15C;
        internal const int ContractFlags = 0x15E;

        /// <summary>
        /// Birth date as three consecutive fields, where the compact record has one BirthDate field
        /// at 0xCC.
        /// </summary>
        internal const int BirthDay = 0x168;
        internal const int BirthMonth = 0x169;
        internal const int BirthYear = 0x16A;
        internal const int Index = 0x1BC;
        internal const int FirstName = 0x1BE;
        internal const int LastName = 0x1C0;
        internal const int ArtistName = 0x1C2;
        internal const int Skills = 0x1C4;
        internal const int MinusSkills = 0x1C6;
        internal const int Traits = 0x1C8;
        internal const int Character = 0x1CA;
        internal const int Condition = 0x1CE;
        internal const int Freshness = 0x1D0;
        /// <summary>
        /// The record has InjuryFrom and InjuryTo where the compact record has InjuryDays.
        /// </summary>
        internal const int InjuryStart = 0x1D8;
        internal const int InjuryFrom = 0x1DA;
        internal const int InjuryTo = 0x1DC;
        internal const int Groggy = 0x1DE;

        /// <summary>
        /// The single-byte fields from 0x21A to 0x226 are declared out of address order. Appearance
        /// and Hair precede Strength, and ClubCountry and ClubNumber at 0x220 and 0x221 sit between
        /// SidePosition2 and Talent.
        /// </summary>
        internal const int Health = 0x218;
        internal const int Strength = 0x21C;
        internal const int Position = 0x21D;
        internal const int SidePosition1 = 0x21E;
        internal const int SidePosition2 = 0x21F;
        internal const int Talent = 0x222;
        internal const int ShirtNumber = 0x223;
        internal const int Appearance = 0x21A;
        internal const int Hair = 0x21B;
        internal const int Nationality = 0x225;
        internal const int SecondNationality = 0x226;
        internal const int InjuryType = 0x228;
        internal const int InjuryFlag = 0x270;

        internal const int Flags = 0x1B0;
        internal const int MoreFlags = 0x1B4;
        internal const int Morale = 0x296;
        internal const int FootAndReputation = 0x282;

        internal const int NationalTeam = 0x26F;
        internal const int FormBase = 0x353;

        /// <summary>
        /// The family fields are spread apart: child birth dates at 0x174, the count at 0x1F6 and
        /// the names at 0x288.
        /// </summary>
        internal const int ChildBirthDates = 0x174;
        internal const int ChildCount = 0x1F6;
        internal const int Relationship = 0x27E;
        internal const int PartnerName = 0x283;
        internal const int NameCountry = 0x286;
        internal const int ChildNames = 0x288;
        internal const int Hobby = 0x28D;
    }
}
