namespace A3_Trainer.Controller
{
    // Hardcoded addresses and layout constants for the stadium data structures.
    internal static class StadiumAddress
    {
        // Two parallel static arrays of stadium records.
        internal const uint CityStadiums = 0x01A48138;
        /// <summary>
        /// Record i of the city array starts at CityStadiums + i * 0x290. For example, i = 3 gives
        /// 0x01A48138 + 0x7B0 = 0x01A488E8.
        /// </summary>
        internal const int CityStadiumSize = 0x290;
        internal const uint OtherStadiums = 0x01A3AF38;
        internal const int OtherStadiumSize = 0xF0;

        // Start of the "other" half of the pool.
        internal const uint OtherFirst = 0x00AE6304;

        // Embedded stadium data inside a city record, and the tribune buffer
        // inside a stadium record.
        internal const int Data = 0x20;
        internal const int Tribunes = 0x04;
        /// <summary>
        /// Size is decimal 208 (0xD0), unlike the hex constants around it.
        /// </summary>
        internal const int Size = 208;

        // Page holder and its fields.
        internal const uint PageHolder = 0x01C6BF4C;
        internal const int CurrentPage = 0x42F8;       // dword: current page
        internal const uint PageVtable = 0x0082891C;
        internal const int PageClubCopy = 0x3758;
        internal const int PageSlot = 0x492C;
        internal const int PageSlots = 0x4930;
        internal const int PageShown = 0x4BA0;
    }

    internal static class StadiumComfort
    {
        /// <summary>
        /// Single-bit masks combined in the Comfort field. Bits below 0x40 are not named here.
        /// </summary>
        internal const int Floodlight = 0x40;
        internal const int UndersoilHeating = 0x80;
        internal const int LuxuryBoxes = 0x100;
        internal const int SeatCushions = 0x200;
        internal const int HeatedSeats = 0x400;
        internal const int RetractablePitch = 0x800;
    }

    // Offsets within a stadium record.
    internal static class StadiumOffset
    {
        /// <summary>
        /// Name (0x02 + 30) ends exactly where City starts (0x20). City ends at 0x35, before
        /// Capacity at 0x38.
        /// </summary>
        internal const int Name = 0x02;       // char[30]
        internal const int City = 0x20;       // char[21]
        internal const int NameSize = 30;
        internal const int CitySize = 21;
        internal const int Capacity = 0x38;
        internal const int Capacity2 = 0x3C;
        internal const int Vip = 0x40;
        internal const int Standing = 0x48;
        internal const int Seats = 0x50;
        internal const int Condition = 0x58;
        internal const int TribuneBits = 0x60;
        internal const int Comfort = 0x64;    // see StadiumComfort
        internal const int Scoreboard = 0x66;
    }
}
