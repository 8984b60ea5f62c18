/*
 * Value type holding a download's byte counts, estimated seconds remaining and percentage done.
 */
namespace CalneVio.AutoUpdate.Model
{
    public struct DownloadProgress
    {
        public long BytesDownloaded { get; set; }

        public long BytesTotal { get; set; }

        public long SecondsRemaining { get; set; }

        public int Percentage { get; set; }
    }
}
