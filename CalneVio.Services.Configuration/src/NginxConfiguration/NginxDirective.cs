/*
 * Directive names used both as XML element names and as nginx output; CreateConfigurationNode
 * switches on them.
 */
namespace CalneVio.Services.Configuration.NginxConfiguration
{
	public static class NginxDirective
	{
		public const string error_log = "error_log";

		public const string http = "http";

		public const string server = "server";

		public const string listen = "listen";

		public const string location = "location";

		public const string root = "root";
	}
}
