/*
 * Describes one cached thumbnail: its media id, image bytes, source folder and file name, and
 * modification time.
 */
namespace Torrora.Media
{
    public interface IThumbnailRecord
    {
        long Id { get; }

        ulong ModificationTime { get; }

        int TimeAdjustment { get; }

        byte[] Thumbnail { get; }

        string FolderPath { get; }

        string FileName { get; }

        bool RecordIsFromThumbFile { get; }
    }
}
