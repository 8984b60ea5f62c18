/*
 * Read-only login session data: login and return URLs, post data, and an app token.
 */
namespace CalneVio.Services.GallaViaId
{
	public interface IGallaViaIdLoginSession
	{
		string LoginUrl { get; }

		string ReturnUrl { get; }

		string LoginPostData { get; }

		string AppIdToken { get; }
	}
}
