/*
 * Reads every video info record into a dictionary keyed by media id. Read reloads from disk,
 * recreates the store if it is not at the current version, then copies the objects. On
 * DataAccessException it logs, recreates, commits and returns what was read so far. Unlike
 * AlbumArtInfoReader, it takes no lock.
 */
using System.Collections.Generic;
using static Torrora.Application.Logging.LogManager;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media.Common;

namespace Torrora.Media.DataAccess.Accessors
{
    
public class VideoInfoReader
{
    private readonly IDataAccessApi<VideoInfo> _storage;

    public VideoInfoReader(IDataAccessApi<VideoInfo> storage)
    {
        _storage = storage;
    }

    public IDictionary<IntegerFsdsFileItemId, VideoInfo> Read()
    {
        _storage.RefreshDataObjectsFromDisk();

        // This runs after the reload, so a store on disk at an old version is recreated and
        // committed before anything is read.
        EnsureDataIsAtCurrentVersion();

        IDictionary<IntegerFsdsFileItemId, VideoInfo> infos = new Dictionary<IntegerFsdsFileItemId, VideoInfo>();

        try
        {
            foreach (VideoInfo videoInfo in _storage.GetDataObjects(DataAccessPolicy.BalancedPerformanceAndAccuracy))
            {
                // A duplicate MediaId throws ArgumentException, which is not caught below.
                infos.Add(videoInfo.MediaId, videoInfo);
            }
        }
        catch (DataAccessException e)
        {
            FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            _storage.Create();
            _storage.Commit();
        }

        return infos;
    }

    public bool IsCurrentVersion
    {
        get
        {
            // Loads before checking, so the version reflects the data on disk.
            _storage.EnsureDataHasBeenLoadedFromDisk();

            return _storage.IsDataAtCurrentVersion();
        }
    }

    /// <summary>
    /// When the version check fails, Create then Commit runs.
    /// </summary>
    private void EnsureDataIsAtCurrentVersion()
    {
        if (!_storage.IsDataAtCurrentVersion())
        {
            _storage.Create();
            _storage.Commit();
        }
    }
}
}
