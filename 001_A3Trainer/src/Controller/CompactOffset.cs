/*
 * Byte layouts for player data: field offsets into the compact player record, bit masks for
 * contract, crowd and extra player flags, and field offsets of the contract struct, each relative
 * to the start of its record. It also declares two small interfaces. IGameMemory reads and writes
 * raw bytes at 32-bit addresses. IGameCode obtains executable memory and writes code bytes into
 * it. The constant classes hold no state.
 */
namespace A3_Trainer.Controller
{
    // Field offsets within the compact player record.
    internal static class CompactOffset
    {
        /// <summary>
        /// Strength follows at 0x02, so Index spans two bytes. Later fields, such as Health,
        /// Condition and Freshness, also sit two bytes apart.
        /// </summary>
        internal const int Index = 0x00;
        internal const int Strength = 0x02;
        internal const int Position = 0x03;
        internal const int SidePosition1 = 0x04;
        internal const int SidePosition2 = 0x05;
        internal const int ClubCountry = 0x06;
        internal const int ClubNumber = 0x07;
        internal const int Talent = 0x08;
        internal const int Skills = 0x0C;
        internal const int MinusSkills = 0x0E;
        internal const int Traits = 0x10;
        internal const int Character = 0x12;
        internal const int Health = 0x14;
        internal const int Condition = 0x16;
        internal const int Freshness = 0x18;
        internal const int Nationality = 0x24;
        internal const int ShirtNumber = 0x26;
        internal const int InjuryStart = 0x2A;
        internal const int InjuryDays = 0x2C;
        internal const int InjuryType = 0x2E;
        internal const int Groggy = 0x2F;

        /// <summary>
        /// This contract block runs from 0x88 to 0x96. The full record keeps the same spacing 0xC8
        /// bytes later, at 0x150 to 0x15E.
        /// </summary>
        internal const int Salary = 0x88;
        internal const int MatchBonus = 0x8A;
        internal const int GoalBonus = 0x8C;
        internal const int ReleaseClause = 0x8E;
        internal const int ContractEnd = 0x94;
        internal const int ContractFlags = 0x96;

        internal const int NationalTeam = 0xB3;

        /// <summary>
        /// Declared out of address order: 0x20 falls between Freshness (0x18) and Nationality
        /// (0x24).
        /// </summary>
        internal const int Flags = 0x20;
        internal const int Morale = 0xCA;
        internal const int BirthDate = 0xCC;
    }

    // Contract flag bits.
    internal static class ContractFlag
    {
        /// <summary>
        /// Masks the low two bits, so the validity value is 0 to 3. The option bits below lie
        /// outside this mask: 0x4001 means regular place plus validity 1.
        /// </summary>
        internal const int ValidityMask = 0x3;
        /// <summary>
        /// Bits 12, 13 and 14 are distinct, so any combination of options can be set together.
        /// </summary>
        internal const int PlayerOption = 0x1000;
        internal const int ClubOption = 0x2000;
        internal const int RegularPlace = 0x4000;
    }

    // Contract struct layout.
    internal static class ContractOffset
    {
        internal const int Salary = 0x00;       // DWORD
        internal const int PointBonus = 0x04;   // DWORD
        internal const int CupBonus = 0x08;     // DWORD
        internal const int TitleBonus = 0x0C;   // DWORD
        internal const int GoalBonus = 0x10;    // DWORD
        /// <summary>
        /// GoalBonus ends at 0x14, so 0x14 and 0x15 have no field. ClubOption ends at 0x1A, and
        /// ExitClause starts at 0x1C.
        /// </summary>
        internal const int Years = 0x16;        // WORD
        internal const int ClubOption = 0x18;   // WORD
        internal const int ExitClause = 0x1C;   // DWORD
    }

    // Crowd flags.
    internal static class CrowdFlag
    {
        /// <summary>
        /// Bit 10 and bit 16. Typed uint to match the other unsigned flag masks.
        /// </summary>
        internal const uint Hated = 0x400;
        internal const uint Darling = 0x10000;
    }

    internal interface IGameMemory
    {
        byte[] Read(uint address, int length);
        void Write(uint address, byte[] data);
    }

    internal interface IGameCode
    {
        /// <summary>
        /// The nullable return lets an implementation report that no block was obtained by
        /// returning null.
        /// </summary>
        uint? AllocateExecutable(int size);
        bool WriteCode(uint address, byte[] data);
    }

    // Extra player flag bits. Bit 31 marks a valid artist name.
    internal static class MoreFlag
    {
        /// <summary>
        /// Typed uint because 0x80000000 is outside int's range and would not compile as an int
        /// constant.
        /// </summary>
        internal const uint HasArtistName = 0x80000000;
    }
}
