/*
 * Reads every album-art record into a dictionary keyed by numeric track id. All storage access
 * happens under AlbumArtInfoLock, the same named lock AlbumArtInfoWriter.Save takes. If reading
 * fails with DataAccessException, the store is recreated and committed, and whatever was read
 * before the failure is returned.
 */
using System.Collections.Generic;
using static Torrora.Application.Logging.LogManager;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media.Music;

namespace Torrora.Media.DataAccess.Accessors
{
    internal class AlbumArtInfoLock : NamedEventLock
    {
        /// <summary>
        /// The fixed name is what makes every instance refer to the same lock.
        /// </summary>
        public AlbumArtInfoLock() : base("CalneVio.AlbumArtInfoLock")
        {
        }
    }

    
public class AlbumArtInfoReader
{
    private readonly IDataAccessApi<AlbumArtInfo> _storage;

    public AlbumArtInfoReader(IDataAccessApi<AlbumArtInfo> storage)
    {
        _storage = storage;
    }

    /// <summary>
    /// A duplicate track id makes Dictionary.Add throw ArgumentException, which this method does
    /// not catch.
    /// </summary>
    public IDictionary<IntegerTrackId, AlbumArtInfo> Read()
    {
        IDictionary<IntegerTrackId, AlbumArtInfo> infos = new Dictionary<IntegerTrackId, AlbumArtInfo>();

        using (new AlbumArtInfoLock())
        {
            try
            {
                foreach (AlbumArtInfo info in _storage.GetDataObjects(DataAccessPolicy.BalancedPerformanceAndAccuracy))
                {
                    // Each record's IntegerTrackId parses its hex id, so a malformed id throws
                    // FormatException here.
                    infos.Add(info.IntegerTrackId, info);
                }
            }
            catch (DataAccessException e)
            {
                FENRETOLogger.WriteExceptionToLog(e, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                // Create and Commit run while the lock is still held. The entries added before the
                // exception stay in the returned dictionary.
                _storage.Create();
                _storage.Commit();
            }
        }

        return infos;
    }

    public bool IsCurrentVersion
    {
        get
        {
            bool isCurrentVersion;
            using (new AlbumArtInfoLock())
            {
                // The data is loaded before the version check, so the check sees what is on disk.
                _storage.EnsureDataHasBeenLoadedFromDisk();

                isCurrentVersion = _storage.IsDataAtCurrentVersion();
            }
            return isCurrentVersion;
        }
    }
}
}
