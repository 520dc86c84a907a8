/*
 * Holds a board member's name parts, which default to empty strings rather than null, and a
 * birthday.
 */
namespace A3_Trainer.Model;

// One person in the club directory

internal sealed class BoardMember
{
    internal string FirstName
    {
        get;
        set;
    } = "";

    internal string LastName
    {
        get;
        set;
    } = "";

    internal GameDate Birthday
    {
        get;
        set;
    }

    internal BoardMember Clone()
    {
        // A memberwise copy is enough here because the strings are immutable and GameDate is a
        // struct.
        return (BoardMember) MemberwiseClone();
    }
}
