/*
 * Declares the thumbnail key file: an index from media id to key info that is loaded or cleared as
 * a whole, with keys added, looked up, moved to a new id, or removed several at once.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;

namespace Torrora.Media
{
    public interface IThumbnailKeyFile
    {
        List<KeyValuePair<long, IKeyInfo>> Keys { get; }

        IFilePath FilePath { get; }

        int GetVersion(int currentVersion);

        void Recreate(int currentVersion);

        void Clear();

        void Load();

        void AddKey(long mediaId, IKeyInfo keyInfo);

        bool ContainsKey(long id);

        bool TryGetValue(long id, out IKeyInfo keyInfo);

        void Remove(params long[] keyIds);

        bool UpdateKeyId(long existingId, long newId);
    }
}
