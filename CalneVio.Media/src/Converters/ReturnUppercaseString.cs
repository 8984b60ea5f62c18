/*
 * An explicit two-state choice in which True has underlying value 0 and False has 1.
 */
namespace CalneVio.Media.Converters
{
    public enum ReturnUppercaseString
    {
        True,
        False
    }
}
