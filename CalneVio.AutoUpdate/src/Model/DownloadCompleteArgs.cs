/*
 * Carries a single flag telling whether a download finished with an error.
 */
namespace CalneVio.AutoUpdate.Model
{
    public struct DownloadCompleteArgs
    {
        public bool ErrorOccured;

        public DownloadCompleteArgs(bool errorOccured)
        {
            ErrorOccured = errorOccured;
        }
    }
}
