/*
 * Media categories for the home view, with implicit zero-based values in declaration order.
 */
namespace CalneVio.Common.Models
{
    public enum HomeViewMediaType
    {
        Music,
        Pictures,
        Videos,
        Documents
    }
}
