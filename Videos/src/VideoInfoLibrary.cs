/*
 * Holds video information per file item id in a dictionary loaded lazily from the store through
 * AccessorFactoryVideoInfo, beside a set of ids marked active in this run. Every public instance
 * member takes the same lock, so loading, lookups, changes and Save do not interleave across
 * threads. Entries read from the store start inactive: Save writes only entries whose id was
 * marked by SetVideoAsActive or added with isActive, so entries never marked are not written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Media;
using Torrora.Media.DataAccess.Accessors;

namespace Videos
{
    /// <summary>
    /// The cache of video information, kept in the video info store (Torrora.Media.DataAccess) between runs so videos are not probed by
    /// the transcoder again. Entries asked for or added in this run are active; Save keeps only those.
    /// </summary>
    public sealed class VideoInfoLibrary
    {
        /// <summary>
        /// The shared instance uses the file-path accessors; the internal constructor lets code in
        /// this assembly pass another factory.
        /// </summary>
        private static readonly VideoInfoLibrary _instance = new VideoInfoLibrary(new AccessorFactoryVideoInfo(new AccessorFilePaths()));

        private readonly AccessorFactoryVideoInfo _accessorFactory;
        private readonly object _lock = new object();
        /// <summary>
        /// May hold ids with no entry in the cache, since SetVideoAsActive does not check; Save
        /// ignores those because it walks the entries.
        /// </summary>
        private readonly HashSet<IntegerFsdsFileItemId> _activeIds = new HashSet<IntegerFsdsFileItemId>();
        private IDictionary<IntegerFsdsFileItemId, VideoInfo> _infos;

        internal VideoInfoLibrary(AccessorFactoryVideoInfo accessorFactory)
        {
            _accessorFactory = accessorFactory;
        }

        public static VideoInfoLibrary Instance
        {
            get { return _instance; }
        }

        public bool ContainsKey(IntegerFsdsFileItemId id)
        {
            lock (_lock)
            {
                // A null id answers false without loading the store.
                return id != null && Infos.ContainsKey(id);
            }
        }

        public VideoInfo GetVideoInfo(IntegerFsdsFileItemId id)
        {
            lock (_lock)
            {
                VideoInfo info;
                return id != null && Infos.TryGetValue(id, out info) ? info : null;
            }
        }

        public VideoInfo GetVideoInfo(IFilePath filePath)
        {
            lock (_lock)
            {
                // Linear search over all entries by path; the first match wins if two ids share a
                // path, and null comes back when none matches.
                return Infos.Values.FirstOrDefault(info => filePath.Equals(info.FilePath));
            }
        }

        public void SetVideoAsActive(IntegerFsdsFileItemId id)
        {
            lock (_lock)
            {
                _activeIds.Add(id);
            }
        }

        public void AddVideoInfo(VideoInfo videoInfo, bool isActive)
        {
            lock (_lock)
            {
                // Replaces any entry with the same MediaId; with isActive false an id already
                // marked active stays active.
                Infos[videoInfo.MediaId] = videoInfo;
                if (isActive)
                {
                    _activeIds.Add(videoInfo.MediaId);
                }
            }
        }

        public void RemoveVideoInfo(IntegerFsdsFileItemId id)
        {
            lock (_lock)
            {
                // Removing also drops the active mark, so a later AddVideoInfo must mark the id
                // again for Save to write it.
                Infos.Remove(id);
                _activeIds.Remove(id);
            }
        }

        public void Save()
        {
            lock (_lock)
            {
                VideoInfoWriter writer = _accessorFactory.GetVideoInfoWriter();
                // Only active entries go to the writer; the cache and the active set are kept as
                // they are after saving.
                foreach (VideoInfo info in Infos.Values.Where(info => _activeIds.Contains(info.MediaId)))
                {
                    writer.Append(info);
                }
                writer.Save();
            }
        }

        /// <summary>
        /// Read from the store on first use; a store that cannot be read gives an empty cache.
        /// </summary>
        private IDictionary<IntegerFsdsFileItemId, VideoInfo> Infos
        {
            get
            {
                // Loads once, under the caller's lock; after a failed read the empty dictionary is
                // kept, so the store is not read again and a later Save writes only entries added
                // afterwards.
                if (_infos == null)
                {
                    try
                    {
                        _infos = _accessorFactory.GetVideoInfoReader().Read();
                    }
                    catch (Exception exception)
                    {
                        LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_ALWAYS_LOG);
                        _infos = new Dictionary<IntegerFsdsFileItemId, VideoInfo>();
                    }
                }
                return _infos;
            }
        }
    }
}
