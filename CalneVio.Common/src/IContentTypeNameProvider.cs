/*
 * Gives a content type's name in lower-case and upper-case forms.
 */
namespace CalneVio.Common
{
    public interface IContentTypeNameProvider
    {
        string GetLowerCase(object contentType);
        string GetUpperCase(object contentType);
    }
}
