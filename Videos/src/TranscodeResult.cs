/*
 * Lists the four outcomes a transcode can report: success, unrecognized format, failure or
 * cancellation.
 */
namespace Videos
{
    public enum TranscodeResult
    {
        Success,
        UnknownVideoFormat,
        Failed,
        Canceled
    }
}
