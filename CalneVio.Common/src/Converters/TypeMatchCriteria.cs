/*
 * Ways to compare two types: an exact match, or assignability in one direction or either
 * direction.
 */
namespace CalneVio.Common.Converters
{
    public enum TypeMatchCriteria
    {
        Exact,
        AssignableFrom,
        AssignableTo,
        AssignableEitherWay
    }
}
