/*
 * Comparison kinds, numbered from Equality at 0 to GreaterThan at 2.
 */
namespace CalneVio.Common.Converters
{
    public enum ComparisonType
    {
        Equality = 0,
        LessThan,
        GreaterThan,
    }
}
