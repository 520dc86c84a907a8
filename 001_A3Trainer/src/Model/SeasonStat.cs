namespace A3_Trainer.Model;

// One value of a player's season statistics: where it lies in the player record and how many bits it uses.

internal sealed class SeasonStat
{
    /// <summary>
    /// Not known from the code: offsets, sizes (16-bit words) and masks must match the season
    /// block of the game's player record; they lie after Morale (0x296) and before FormBase (0x353).
    /// </summary>
    internal static readonly SeasonStat[] All =
    [
        new SeasonStat( "Einsätze", 0x2A0, 0xFF ),
        new SeasonStat( "Tore", 0x2A2, 0xFF ),
        new SeasonStat( "Vorlagen", 0x2A4, 0xFF ),
        new SeasonStat( "Eigentore", 0x2A6, 0xFF ),
        new SeasonStat( "Gelbe Karten", 0x2A8, 0x3F ),
        new SeasonStat( "Gelb-Rote Karten", 0x2AA, 0x3F ),
        new SeasonStat( "Rote Karten", 0x2AC, 0x3F ),
        new SeasonStat( "Spiele gesperrt", 0x2AE, 0x3F )
    ];

    private SeasonStat( string caption, int offset, int mask )
    {
        Caption = caption;
        Offset = offset;
        Mask = mask;
    }

    internal string Caption
    {
        get;
    }

    // Word in the full player record.
    internal int Offset
    {
        get;
    }

    internal int Mask
    {
        get;
    }
}
