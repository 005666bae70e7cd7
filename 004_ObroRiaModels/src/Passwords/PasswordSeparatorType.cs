/*
 * Password separator choices, with values 0 through 5 in declaration order.
 */
namespace ObroRia.Models.Passwords
{
    public enum PasswordSeparatorType
    {
        Hyphen,
        Comma,
        Space,
        Underscore,
        Period,
        Last
    }
}
