using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.Music;
using Torrora.Media.Source.Device;
using Torrora.Media.Sync.SyncNodes;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// This class has methods to serialize and deserialize Sync Relationships
    /// </summary>
    public static class SyncRelationshipSerializationHelper
    {
        #region Private Members

        // Music media tokens
        private const char PlaylistTransactionToken = 'P';
        /// <summary>
        /// These single-character tokens are written to disk next to each id and select the id
        /// class when reading back, so existing values must not change or be reused.
        /// </summary>
        private const char TrackTransactionToken = 'T';
        private const char ArtistTransactionToken = 'A';
        private const char AlbumTransactionToken = 'M';
        private const char GenreTransactionToken = 'G';
        
        // Photo/Video (FSDS) media tokens
        private const char FsdsFileItemTransactionToken = 'I';
        private const char FsdsListTransactionToken = 'L';
        private const char FsdsLibraryFolderTransactionToken = 'F';
        private const char AlbumArtTransactionToken = 'U';

        // All music media tokens
        private const char TopLevelMusicToken = 'C';
        
        #endregion
        /// <summary>
        /// Initializes a SyncRelationship from serialization information
        /// </summary>
        internal static void InitializeWithSerializationInfo(SerializationInfo info, SyncRelationship relationship)
        {
            // AreFilePaths is read with no presence check, so data lacking it throws; it decides
            // whether stored paths become file or folder paths.
            bool areFilePaths = info.GetBoolean("AreFilePaths");
            // Names are gathered once up front so optional members can be checked without catching
            // exceptions from SerializationInfo.
            HashSet<string> entryNames = GetEntryNames(info);

            relationship.DesktopMediaId = GetMediaIdFromSerializationInfo(info, "DesktopId", "DesktopIdToken", entryNames);
            relationship.DesktopPath = GetPathFromSerializationInfo(info, areFilePaths, "DesktopPath", entryNames);
            relationship.DesktopPlaylistName = GetStringFromSerializationInfo(info, "DesktopPlaylistName", entryNames);
            relationship.DeviceMediaId = GetMediaIdFromSerializationInfo(info, "DeviceId", "DeviceIdToken", entryNames);
            relationship.DevicePath = GetPathFromSerializationInfo(info, areFilePaths, "DevicePath", entryNames);
            // SyncMask is also required; it is always written, so any stream this class wrote
            // contains it.
            relationship.SyncMask = (SyncMask)info.GetInt32("SyncMask");
            relationship.LastSyncTimeTicks = GetInt64FromSerializationInfo(info, "LastSyncTime", entryNames);
            relationship.DeviceDateTakenTicks = GetInt64FromSerializationInfo(info, "DeviceDateTakenTicks", entryNames);
            relationship.HasDeviceDateTakenChanged = GetBoolFromSerializationInfo(info, "HasDeviceDateTakenChanged", entryNames);

            // The serialized file paths have no volume and instead contain a "DriveQualifier" to virtualize the volumes
            if (areFilePaths)
            {
                AssignVolumeToDeviceFilePath(relationship);
            }
        }

        /// <summary>
        /// Makes the given relationship's DevicePath, if it is a file path, drive qualified
        /// </summary>
        private static void AssignVolumeToDeviceFilePath(SyncRelationship relationship)
        {
            IFilePath filePath = relationship.DevicePath as IFilePath;

            if (filePath != null && relationship.DeviceMediaId != null)
            {
                UnifiedVolumeType volume;
                // The device id decides the volume: ids that DeviceItemHelper counts as internal
                // map to Internal storage, all others to Removable.
                if (DeviceItemHelper.IsInternal(relationship.DeviceMediaId.AsInt64))
                {
                    volume = UnifiedVolumeType.Internal;
                }
                else
                {
                    volume = UnifiedVolumeType.Removable;
                }
                relationship.DevicePath = filePath.ToDriveQualifiedPath(volume);
            }
        }

        /// <summary>
        /// This method always returns a value. If the value at the tag/name 
        /// is null, it will throw an exception. If there is simply no value there
        /// (this is a new member), it will return the default value without complaining.
        /// Because the serialized version of the object on the disk may not have all the 
        /// members that they publicly expose, we have to gracefully accomodate the fact 
        /// that there may not be any serialized data for a member. We accomplish this by 
        /// enumerating all the entries first to see if there is anything there. If there isn't, 
        /// we simply return false. We don't throw any exceptions because we want to be compatible 
        /// with the widest range of data possible.
        /// </summary>
        private static bool GetBoolFromSerializationInfo(SerializationInfo info, string tag, HashSet<string> entryNames)
        {
            if (!entryNames.Contains(tag))
                return default(bool);

            return info.GetBoolean(tag);
        }

        /// <summary>
        /// Enumerates the entry names stashed in a serialization info object
        /// </summary>
        private static HashSet<string> GetEntryNames(SerializationInfo info)
        {
            HashSet<string> entryNames = new HashSet<string>();
            SerializationInfoEnumerator infoEnumerator = info.GetEnumerator();

            while(infoEnumerator.MoveNext())
            {
                SerializationEntry entry = infoEnumerator.Current;
                entryNames.Add(entry.Name);
            }

            return entryNames;
        }

        private static IntegerMediaId GetMediaIdFromSerializationInfo(SerializationInfo info, string idString, string tokenString, HashSet<string> entryNames)
        {
            // Id and token are stored as a pair; when either one is missing the id counts as
            // absent rather than half-read.
            if (!entryNames.Contains(idString) || !entryNames.Contains(tokenString))
            {
                // If this value does not exist, return null indicating as such
                return null;
            }

            long rawId = info.GetInt64(idString);
            char token = info.GetChar(tokenString);
            return GenerateId(rawId, token);
        }

        private static IFullPath GetPathFromSerializationInfo(SerializationInfo info, bool isFile, string tag, HashSet<string> entryNames)
        {
            if (!entryNames.Contains(tag))
            {
                return null;
            }
            string pathString = info.GetString(tag);
            // An empty stored path is read as null, just like a missing one.
            if (!string.IsNullOrEmpty(pathString))
            {
                // The single AreFilePaths flag applies to both desktop and device paths, so they
                // are both read as files or both as folders.
                if (isFile)
                    return new FilePath(pathString);
                else
                    return new FolderPath(pathString);
            }
            return null;
        }

        private static string GetStringFromSerializationInfo(SerializationInfo info, string tag, HashSet<string> entryNames)
        {
            if (!entryNames.Contains(tag))
            {
                // If this value does not exist, return null indicating that as such
                return null;
            }

            return info.GetString(tag);
        }

        private static long GetInt64FromSerializationInfo(SerializationInfo info, string tag, HashSet<string> entryNames)
        {
            // Zero stands for a missing tick count, and the writer only stores ticks that are
            // above zero or DateTime.MinValue.
            if (!entryNames.Contains(tag))
            {
                // If this value does not exist, return 0 indicating that as such
                return 0;
            }

            return info.GetInt64(tag);
        }

        private static IntegerMediaId GenerateId(long rawId, char desktopIdToken)
        {
            switch (desktopIdToken)
            {

                case TrackTransactionToken:
                    return new IntegerTrackId(rawId);
                case PlaylistTransactionToken:
                    return new IntegerPlaylistId(rawId);
                case AlbumTransactionToken:
                    return new IntegerAlbumId(rawId);
                case AlbumArtTransactionToken:
                    return new IntegerAlbumArtId(rawId);
                case GenreTransactionToken:
                    return new IntegerGenreId(rawId);
                case ArtistTransactionToken:
                    return new IntegerArtistId(rawId);
                case FsdsFileItemTransactionToken:
                    return new IntegerFsdsFileItemId(rawId);
                case FsdsListTransactionToken:
                    return new IntegerFsdsListId(rawId);
                case FsdsLibraryFolderTransactionToken:
                    return new IntegerLibraryFolderId(rawId);
                case TopLevelMusicToken:
                    return new IntegerTopLevelListId(rawId);

                // An unknown token means the data cannot be mapped to any id class, and the whole
                // relationship fails to load.
                default: throw new ArgumentException("Invalid media token");
            }
        }

        /// <summary>
        /// Initialize the SerializationInfo from a SyncRelationship
        /// </summary>
        public static void AddSerializationInfo(SerializationInfo info, SyncRelationship relationship)
        {
            if (relationship.DesktopMediaId != null)
            {
                info.AddValue("DesktopId", relationship.DesktopMediaId.AsInt64);
                // Each id is written as its raw Int64 plus a type token, since the number alone
                // cannot tell which id class to rebuild.
                info.AddValue("DesktopIdToken", GetTokenForIntegerMediaId(relationship.DesktopMediaId));
            }
            if (relationship.DesktopPath != null)
            {
                info.AddValue("DesktopPath", relationship.DesktopPath.OriginalPath);
            }
            if (relationship.DeviceMediaId != null)
            {
                info.AddValue("DeviceId", relationship.DeviceMediaId.AsInt64);
                info.AddValue("DeviceIdToken", GetTokenForIntegerMediaId(relationship.DeviceMediaId));
            }
            if (relationship.DevicePath != null)
            {
                info.AddValue("DevicePath", relationship.DevicePath.OriginalPath);
            }
            if (relationship.DesktopPlaylistName != null)
            {
                info.AddValue("DesktopPlaylistName", relationship.DesktopPlaylistName);
            }
            info.AddValue("SyncMask", (int)relationship.SyncMask);
            // True when either path is a file path, which is why the reader treats both paths as
            // files in that case.
            info.AddValue("AreFilePaths", (relationship.DesktopPath is IFilePath) || (relationship.DevicePath is IFilePath));
            // DateTime.MinValue.Ticks is 0, so only positive tick counts are written; the reader
            // returns 0 when the entry is missing.
            if (relationship.LastSyncTimeTicks > DateTime.MinValue.Ticks)
            {
                info.AddValue("LastSyncTime", relationship.LastSyncTimeTicks);
            }
            // The changed flag is only stored together with a positive date-taken value, so
            // without one it reads back as false.
            if (relationship.DeviceDateTakenTicks > 0)
            {
                info.AddValue("DeviceDateTakenTicks", relationship.DeviceDateTakenTicks);
                info.AddValue("HasDeviceDateTakenChanged",relationship.HasDeviceDateTakenChanged);
            }
        }
        
        private static char GetTokenForIntegerMediaId(IntegerMediaId id)
        {
            // The checks run in order and the first match wins, so a subclass must come before its
            // base class if these id types ever inherit from each other.
            if (id is IntegerTrackId)
            {
                return TrackTransactionToken;
            }
            if (id is IntegerPlaylistId)
            {
                return PlaylistTransactionToken;
            }
            if (id is IntegerAlbumId)
            {
                return AlbumTransactionToken;
            }
            if (id is IntegerAlbumArtId)
            {
                return AlbumArtTransactionToken;
            }
            if (id is IntegerGenreId)
            {
                return GenreTransactionToken;
            }
            if (id is IntegerArtistId)
            {
                return ArtistTransactionToken;
            }
            if (id is IntegerFsdsFileItemId)
            {
                return FsdsFileItemTransactionToken;
            }
            if (id is IntegerFsdsListId)
            {
                return FsdsListTransactionToken;
            }
            if (id is IntegerLibraryFolderId)
            {
                return FsdsLibraryFolderTransactionToken;
            }
            if (id is IntegerTopLevelListId)
            {
                return TopLevelMusicToken;
            }
            throw new ArgumentException("Invalid Media Id");
        }
    }
}
