/*
 * Callback signatures for reporting download and install progress and completion, and for
 * announcing an available update; each takes one model argument.
 */
namespace CalneVio.AutoUpdate.Model
{
    public delegate void DownloadCompleteDelegate( DownloadCompleteArgs args );
	
    public delegate void DownloadProgressDelegate( DownloadProgress progress );

    public delegate void InstallCompleteDelegate( InstallCompleteArgs args );

    public delegate void InstallProgressDelegate( InstallProgress progress );

    public delegate void UpdateAvailableDelegate( UpdateInfo updateInfo );
}
