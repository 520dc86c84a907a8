using System;

namespace A3_Trainer.Model;

// One financial investment of the club.

internal sealed class Investment
{
    // Sorting slot
    internal int Slot
    {
        get;
        set;
    }

    // Index into the five investment partners
    internal int Partner
    {
        get;
        set;
    }

    internal long Paid
    {
        get;
        set;
    }

    internal long Base
    {
        get;
        set;
    }

    // Price-history index at the time of purchase
    internal int IndexAtPurchase
    {
        get;
        set;
    }

    // Present value at a given history index; a purchase index of 0 keeps the principal.
    internal long ValueAt( int index )
    {
        // Scales the principal with the index: base 10000 bought at 200 is worth 15000 at 300.
        // Multiplying first in long keeps precision; the division truncates.
        if ( IndexAtPurchase != 0 ) return Base * index / IndexAtPurchase;

        return Base;
    }

    // Principal that reproduces a desired present value at the given history index; the inverse of the formula above.
    internal long BaseFor( long value, int index )
    {
        // A value of 15000 at index 300 with purchase index 200 gives 10000. A zero index would
        // divide by zero, so the value is returned unchanged; truncation can leave ValueAt of the
        // result slightly short.
        if ( IndexAtPurchase != 0 && index != 0 ) return value * IndexAtPurchase / index;

        return value;
    }
}
