/*
 * Gives an empty name, in lower or upper case, for any content type.
 */
namespace CalneVio.Common
{
	public class NullContentTypeNameProvider : IContentTypeNameProvider
	{
		public string GetLowerCase(object contentType) { return string.Empty; }
		public string GetUpperCase(object contentType) { return string.Empty; }
	}
}
