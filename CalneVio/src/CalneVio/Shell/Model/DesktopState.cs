/*
 * Nine desktop states, with None as the zero default, covering download and install progress and
 * errors.
 */
namespace CalneVio.Shell.Model
{
	public enum DesktopState
	{
		None,
		Aailable,
		DownloadReady,
		Downloading,
		DownloadError,
		InstallReady,
		Installing,
		InstallError,
		Error
	}
}
