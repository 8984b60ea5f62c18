/*
 * Declares the thumbnail data file, whose records are read by media id and unsigned byte offset;
 * writing a new record also takes the key file, and a record's id can be updated in place at its
 * offset.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media
{
    public interface IThumbnailDatFile
    {
        IFilePath FilePath { get; }

        int GetVersion(int currentVersion);

        void Recreate(int currentVersion);

        IThumbnailRecord GetThumbRecord(long requestedId, UInt64 offset);

        IThumbnailRecord GetThumbnail(long requestedId, UInt64 offset);

        void WriteNewThumbnail(IThumbnailRecord record, IThumbnailKeyFile keyFile);

        bool UpdateThumbnailId(UInt64 offset, long id);
    }
}
