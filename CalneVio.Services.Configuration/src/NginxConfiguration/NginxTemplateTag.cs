/*
 * Names for reading the template: log levels, whose member names are written verbatim and parsed
 * by exact name, the root element and version attribute, and XPath paths from the document.
 */
namespace CalneVio.Services.Configuration.NginxConfiguration
{
	public enum NginxErrorLogLevel
	{
		debug,
		info,
		notice,
		warn,
		error,
		crit,
		alert,
		emerg,
		debug_core,
		debug_alloc,
		debug_mutex,
		debug_event,
		debug_http,
		debug_imap
	}

	public static class NginxTemplateTag
	{
		public const string root = "nginx.conf";
		public const string version = "version";
		public const string rimdav = "rimdav";
	}

	public static class NginxTemplateXpath
	{
		public const string main_error_log = "nginx.conf/error_log";
		public const string http_server = "nginx.conf/http/server";
		public const string rimdav_server = "nginx.conf/http/server[@id='rimdav']";
	}
}
