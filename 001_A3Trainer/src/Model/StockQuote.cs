using System;

namespace A3_Trainer.Model;

// One quoted security from the exchange's stock list.

internal sealed class StockQuote
{
    internal int Index
    {
        get;
        set;
    }

    internal string Name
    {
        get;
        // Defaults to the empty string so the combo box never shows null unless null is assigned.
        set;
    } = "";

    // Null for a security not issued by a club
    internal ClubKey? Club
    {
        get;
        set;
    }

    internal int Shares
    {
        get;
        set;
    }

    internal float Price
    {
        get;
        set;
    }

    // The combo box relies on this to show the name of an entry
    public override string ToString() => Name;
}
