namespace A3_Trainer.Model;

// Lightweight identity of a club: country id and club number within the country.

internal struct ClubKey
{
    // Country id of the club.
    internal int Country
    {
        get;
    }

    // Club number inside the country.
    internal int Number
    {
        get;
    }

    internal ClubKey( int country, int number )
    {
        Country = country;
        Number = number;
    }

    public override bool Equals( object obj )
    {
        return obj is ClubKey other && other.Country == Country && other.Number == Number;
    }

    public override int GetHashCode()
    {
        // Country sits 8 bits up so club numbers below 256 hash apart; Equals still compares both
        // fields, so collisions only cost speed.
        return (Country << 8) ^ Number;
    }

    public override string ToString()
    {
        return Country + "/" + Number;
    }
}
