using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Source.DesktopThumbnailDb
{
    /// <summary>
    /// Represents the .KEY file for the thumbnailDabase.
    /// This file is indexed upon construction and contains a  map corresponding mediaId to <see cref="KeyInfo"/>
    /// </summary>
    public sealed class ThumbnailKeyFile : IThumbnailKeyFile
    {
        private IDictionary<long, KeyInfo> _keys;

        private IFileSession _fileSession;

        private readonly IFilePath _filePath;
        public ThumbnailKeyFile(IFilePath keyFilePath, IFileSession fileSession)
        {
            _keys = new Dictionary<long, KeyInfo>();

            _filePath = keyFilePath;
            _fileSession = fileSession;
        }

        public List<KeyValuePair<long, IKeyInfo>> Keys
        {
            get
            {
                // Returns a copy, so callers can enumerate it while keys are added or removed.
                return _keys.Select(pair => new KeyValuePair<Int64, IKeyInfo>(pair.Key, pair.Value)).ToList();
            }
        }

        public void Clear()
        {
            _keys.Clear();
        }

        public int GetVersion(int currentVersion)
        {
            try
            {
                long length;

                _filePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.Refresh, out length);

                if (length == 0)
                {
                    //File is 0 bytes, assume current version.
                    StampCurrentVersion(currentVersion);
                    return currentVersion;
                }

                BinaryReader reader = _fileSession.GetBinaryReader();

                reader.BaseStream.Seek(0, SeekOrigin.Begin);

                Int32 fileVersion = reader.ReadInt32();

                return fileVersion;

            }
            catch (Exception)
            {
                //if we are here is because we can't open the file, most likely the 
                //file is being used by the device. That means that we shouldn't recreate thumbdb
                return 0;

            }

        }



        public void Recreate(int currentVersion)
        {
            _fileSession.Close();

            _filePath.TryTruncate();
            StampCurrentVersion(currentVersion);
        }

        private void StampCurrentVersion(int currentVersion)
        {
            BinaryWriter writer = _fileSession.GetBinaryWriter();
            writer.Write(currentVersion);
            writer.Flush();
        }


        public void Load()
        {

            if (null == _filePath || !_filePath.Exists)
            {
                return;
            }

            var reader = _fileSession.GetBinaryReader();

            // Skips the 4-byte version stamp. A trailing partial entry makes ReadInt64/ReadUInt64
            // throw, since the loop only stops at exact end.
            reader.BaseStream.Seek(4, SeekOrigin.Begin);
            IDictionary<long, KeyInfo> keys = new Dictionary<Int64, KeyInfo>();
            // The field is replaced before reading, so entries read before an exception remain the
            // loaded set.
            this._keys = keys;

            while (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                var keyInfo = new KeyInfo();
                // Each entry's own position is remembered so its id can later be rewritten in
                // place.
                keyInfo.RecordOffset = reader.BaseStream.Position;

                var thisId = reader.ReadInt64();
                keyInfo.OffSet = reader.ReadUInt64();
                keyInfo.ThumbnailDatSize = reader.ReadUInt64();
                keyInfo.DateAdded = reader.ReadUInt64();

                // Id 0 entries are skipped and not indexed.
                if (thisId != 0)
                {
                    // On a duplicate id the first entry wins and later ones are only logged.
                    if (!keys.Keys.Contains(thisId))
                    {
                        keys.Add(thisId, keyInfo);
                    }
                    else
                    {
                        // We should generally never have the key duplicated
                        LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_THUMBNAIL_CACHE_DUPLICATE_KEY_DETECTED);
                    }
                }
            }
        }

        public void AddKey(Int64 mediaId, IKeyInfo keyInfo)
        {
            BinaryWriter writer = _fileSession.GetBinaryWriter();

            // New entries are appended; RecordOffset is taken before writing so it points at this
            // entry's id.
            writer.Seek(0, SeekOrigin.End);

            //add key to index
            var key = new KeyInfo( keyInfo, writer.BaseStream.Position);   //record offset in file       


            writer.Write(mediaId);
            writer.Write(key.OffSet);
            writer.Write(key.ThumbnailDatSize);
            writer.Write(key.DateAdded);

            writer.Flush();

            // Dictionary.Add throws on an existing id, but only after the entry has already been
            // written to the file.
            _keys.Add(mediaId, key);

        }

        public bool ContainsKey(Int64 id)
        {
            return _keys.ContainsKey(id);
        }

        public bool TryGetValue(Int64 id, out IKeyInfo keyInfo)
        {
            KeyInfo rawKeyInfo;
            if(_keys.TryGetValue(id, out rawKeyInfo))
            {
                keyInfo = rawKeyInfo;
                return true;
            }
 
            keyInfo = null;
            return false;
        }


        /// <summary>
        /// Rewrites the key file from the dictionary, assigning fresh RecordOffsets in enumeration
        /// order so later in-place id updates hit the right entry.
        /// </summary>
        private void RegenerateKeys()
        {
            _fileSession.Close();
            
            _filePath.Delete();

            BinaryWriter writer = _fileSession.GetBinaryWriter();
            writer.Seek(0, SeekOrigin.Begin);

            // Writes a fixed version value rather than the caller's current version.
            writer.Write(100002);

            long key;
            KeyInfo keyInfo;

            foreach (var pair in _keys)
            {
                key = pair.Key;
                keyInfo = pair.Value;


                keyInfo.RecordOffset = writer.BaseStream.Position;
                writer.Write(key);
                writer.Write(keyInfo.OffSet);
                writer.Write(keyInfo.ThumbnailDatSize);
                writer.Write(keyInfo.DateAdded);
            }

            writer.Flush();
            _fileSession.Close();
        }


        public void Remove(params Int64[] keyIds)
        {
             bool dictionaryChanged = false;

            foreach (Int64 key in keyIds)
            {             
                // Tracks whether any id was present; the file is only rewritten when something was
                // removed.
                dictionaryChanged = _keys.Remove(key) ? true : dictionaryChanged;
            }

            if(dictionaryChanged)
            {
                 RegenerateKeys();
            }

           
        }

        /// <summary>
        /// Update the Id of the old Media to the new media delivered by the thumbnailRecord
        /// </summary>
        public bool UpdateKeyId(Int64 oldId, Int64 newId)
        {      
            KeyInfo keyInfo;
            if (_keys.TryGetValue(oldId, out keyInfo))
            {
                //update the id of the key
                try
                {
                    //key file offset
                    BinaryWriter stream = _fileSession.GetBinaryWriter();
                    // Seek here takes an int offset; checked makes an offset beyond int range
                    // throw into the catch instead of wrapping.
                    stream.Seek(checked((int)keyInfo.RecordOffset), SeekOrigin.Begin);
                    stream.Write(newId);
                }
                catch (Exception ex)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_ALWAYS_LOG);
                    return false;
                }           

                // The dictionary changes only after the file write succeeded. If newId already
                // exists, its entry is overwritten.
                _keys.Remove(oldId);
                _keys[newId] = keyInfo;

                return true;
            }

            return false;
        }


        public IFilePath FilePath
        {
            get { return _filePath; }
        }
    }


    public class KeyInfo :IKeyInfo
    {
        public KeyInfo()
        {
        }

        /// <summary>
        /// Copies the data-file fields and sets where this entry sits in the key file.
        /// </summary>
        internal KeyInfo(IKeyInfo keyInfo, long internalKeyOffset)
        {
            this.RecordOffset = internalKeyOffset;
            this.OffSet = keyInfo.OffSet;
            this.ThumbnailDatSize = keyInfo.ThumbnailDatSize;
            this.DateAdded = keyInfo.DateAdded;
            
        }

        /// <summary>
        /// gets or sets the offset in the dat file for this key; 
        /// </summary>
        public ulong OffSet { get; set; }

        /// <summary>
        /// gets or sets the size (in bytes) of this key in the .dat file
        /// </summary>
        public ulong ThumbnailDatSize { get; set; }

        /// <summary>
        /// gets or sets the datetime (in ticks) this mediaitem was added to MediaDb
        /// </summary>
        public ulong DateAdded { get; set; }
        

        /// <summary>
        /// gets or sets the record offset in the .key file
        /// </summary>
        internal long RecordOffset { get; set; }
    }
}
