namespace A3_Trainer.Model;

// One line of the depot: which stock the club holds, how many shares and what they were paid for.

internal sealed class DepotPosition
{
    internal int Slot
    {
        get;
        set;
    }

    internal int Stock
    {
        get;
        set;
    }

    internal int Shares
    {
        get;
        set;
    }

    internal float PurchasePrice
    {
        get;
        // Float like StockQuote.Price; float keeps about seven significant digits.
        set;
    }
}
