#region

using System;
using System.Collections.Generic;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media.Format;
using Torrora.Common.Filesystem;
using Torrora.Media.Sync.SyncProviders.Device.Destination.Music;

#endregion

namespace Torrora.Media.Sync.SyncProviders.Device.Destination
{
    /// <summary>
    /// DeviceChanges contains the dictionaries in which items that are changed on the device are listed.
    /// There's also a list of items that we're retaining (retaining is necessary for items that were added on the device and not yet synced to the PC; it is done so
    /// that they can later be added back as new-to-device items).
    /// </summary>
    public class DeviceChanges
    {
        #region Fields

        /// <summary>
        /// Keyed by track id; a track seen twice in one changes file keeps a single entry, so later
        /// tags update the same object.
        /// </summary>
        private IDictionary<long, DeviceTrackInfo> _deviceChangedTracks;
        private readonly IDictionary<long, DevicePlaylistInfo> _deviceChangedPlaylists;
        private readonly IDictionary<long, DevicePlaylistInfo> _deviceDeletedPlaylists;

        /// <summary>
        /// Holds raw records to write back ahead of the playlist records; emptied after every write
        /// so each record is written only once.
        /// </summary>
        private Dictionary<long, byte[]> _retainedNewItems = new Dictionary<long, byte[]>();

        #endregion

        #region Constructor

        public DeviceChanges()
        {
            _deviceChangedPlaylists = new Dictionary<long, DevicePlaylistInfo>();
            _deviceDeletedPlaylists = new Dictionary<long, DevicePlaylistInfo>();
            _deviceChangedTracks = new Dictionary<long, DeviceTrackInfo>();
        }

        #endregion

        #region IDeviceChanges implementation

        public IDictionary<long, DeviceTrackInfo> DeviceChangedTracks
        {
            get
            {
                return _deviceChangedTracks;
            }
        }

        public IDictionary<long, DevicePlaylistInfo> DeviceChangedPlaylists
        {
            get
            {
                return _deviceChangedPlaylists;
            }
        }

        public IDictionary<long, DevicePlaylistInfo> DeviceDeletedPlaylists
        {
            get
            {
                return _deviceDeletedPlaylists;
            }
        }

        /// <summary>
        /// Reads change items from a Stream and fills the list in memory.
        /// </summary>
        /// <param name="changeStream"></param>
        public void ReadChanges(Stream changeStream)
        {
            try
            {
                using (var metadataReader = new JavaBinaryReader(changeStream))
                {
                    // -1 means no jCHG index has been read since the last add or delete record; a
                    // change written without an index keeps -1.
                    int currentIndex = -1;
                    bool changeApplied = false;
                    DevicePlaylistInfo currentPlaylist = null;
                    DeviceTrackInfo currentOrigTrack = null;
                    DevicePlaylistInfo entryToReplace = null;

                    try
                    {
                        while (true)
                        {
                            // Each record is a one-byte tag followed by a compressed length; the
                            // payload layout depends on the tag.
                            var tag = metadataReader.ReadByte();
                            var length = metadataReader.ReadCompressedInt();

                            //Added error detection and handling based on current stream length
                            var stream = metadataReader.BaseStream;
                            // A declared length longer than the bytes left means a truncated file;
                            // checking here stops a bad length from reading into the next record
                            // or past the end.
                            if (stream != null && stream.CanSeek)
                            {
                                try
                                {
                                    var currentStreamLength = (stream.Length - stream.Position);
                                    if (length > currentStreamLength)
                                    {
                                        // Throw FileCorruptedException, so that it is caught and handled by SyncController
                                        throw new FileCorruptedException();
                                    }
                                }
                                catch (NotSupportedException ex)
                                {
                                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_GENERAL_ERROR);
                                }
                            }

                            switch (tag)
                            {
                                // A track id record makes that track current; play-count tags that
                                // follow apply to it until the next track id.
                                case 100://"jTID"
                                    var id = metadataReader.ReadInt64();
                                    currentOrigTrack = CreateOrReplaceTrack(_deviceChangedTracks, id);
                                    break;
                                case 129://"jTPO"
                                    // A play-count tag before any track id fails validation rather
                                    // than being silently dropped.
                                    Validate.ParamNotNull(currentOrigTrack, "currentOrigTrack");
                                    var originalPlayCount = metadataReader.ReadInt32();
                                    //once set it should never change. If it does, there is a problem
                                    if (!currentOrigTrack.OriginalCountSet)
                                    {
                                        currentOrigTrack.OriginalPlayCount = originalPlayCount;
                                    }
                                    break;
                                case 136://"jTPN"
                                    Validate.ParamNotNull(currentOrigTrack, "currentNewTrack");
                                    currentOrigTrack.NewPlayCount = metadataReader.ReadInt32();
                                    break;
                                case 200://"jPID"
                                    var playlistId = metadataReader.ReadInt64();
                                    // Reuses an existing entry, so name and change records for one
                                    // playlist id build up on a single object across the file.
                                    currentPlaylist = GetNewOrExistingEntry(_deviceChangedPlaylists, playlistId);
                                    break;
                                case 209://"jPON":
                                    Validate.ParamNotNull(currentPlaylist, "currentPlaylist");
                                    currentPlaylist.OriginalName = metadataReader.ReadUtf8StringFromBytes(length);
                                    break;
                                case 205://"jPNN":
                                    Validate.ParamNotNull(currentPlaylist, "currentPlaylist");
                                    currentPlaylist.NewName = metadataReader.ReadUtf8StringFromBytes(length);
                                    break;
                                case 210://"jCHG":
                                    // jCHG and jCHS only stage values; they take effect on the
                                    // next jADT or jDLT, which then resets them to -1 and false.
                                    currentIndex = metadataReader.ReadInt32();
                                    break;
                                case 212://"jCHS":
                                    changeApplied = Convert.ToBoolean(metadataReader.ReadByte());
                                    break;
                                case 207://"jADT":
                                    Validate.ParamNotNull(currentPlaylist, "currentPlaylist");
                                    var trackId = metadataReader.ReadInt64();
                                    // After the change is recorded, index and applied flag are
                                    // reset so they cannot carry over to the next change.
                                    currentPlaylist.Changes.Add(new DevicePlaylistChange(currentIndex, true, trackId, changeApplied));
                                    currentIndex = -1;
                                    changeApplied = false;
                                    break;
                                case 208://"jDLT":
                                    Validate.ParamNotNull(currentPlaylist, "currentPlaylist");
                                    trackId = metadataReader.ReadInt64();
                                    currentPlaylist.Changes.Add(new DevicePlaylistChange(currentIndex, false, trackId, changeApplied));
                                    currentIndex = -1;
                                    changeApplied = false;
                                    break;
                                case 206://playlist delete
                                    var playlistResetId = metadataReader.ReadInt64();
                                    // A delete replaces any earlier delete entry for the same id,
                                    // and is remembered so that a following name record can be
                                    // matched to it.
                                    entryToReplace = new DevicePlaylistInfo() { Id = playlistResetId };
                                    CreateOrReplaceEntry(_deviceDeletedPlaylists, playlistResetId, entryToReplace);
                                    break;
                                case 201://playlist name
                                    var playlistName = metadataReader.ReadUtf8StringFromBytes(length);

                                    //since playlist names are always set AFTER deletes, if name is filled we must remove
                                    //newly created playlists via this sync, so that no duplicate with same name is added post-sync
                                    if (entryToReplace != null)
                                    {
                                        var matchingChangedPlaylistId = FindMatchingPlaylistByName(playlistName);
                                        if (matchingChangedPlaylistId != null)
                                        {
                                            // Only the first changed playlist with a matching new
                                            // name is removed; further matches stay.
                                            _deviceChangedPlaylists.Remove((long)matchingChangedPlaylistId);
                                        }
                                        entryToReplace = null;
                                    }
                                    break;

                                //Unknown tag, skip it:
                                default:
                                    // Unknown tags are skipped by their declared length, so newer
                                    // record types do not break parsing.
                                    metadataReader.ReadBytes(length);
                                    break;
                            }//switch

                        }//while(true)
                    }
                    catch (EndOfStreamException)
                    {
                        /**
                         * Finished reading the file...
                         * Unfortunately, there is no way to test for EOF on a .NET stream, so we expect the end of file exception. 
                         **/   
                    }
                }//using
            }
            catch (ArgumentException aex)
            {
                // Handling the ArgumentException if patch file is corrupted during transfer
                LogManager.FENRETOLogger.WriteExceptionToLog(aex, LogConstants.LOG_ID_INVALID_CHANGES_FORMAT);
                // Each failure is logged under its own id and rethrown unchanged, so the caller
                // still sees the original exception type.
                throw;
            }
            catch (FileCorruptedException fcex)
            {
                // Handling the FileCorruptedException if patch file is corrupted during transfer
                LogManager.FENRETOLogger.WriteExceptionToLog(fcex, LogConstants.LOG_ID_INVALID_CHANGES_FORMAT);
                throw;
            }
            catch (IOException ioex)
            {
                // Handling the IOException if patch file is corrupted during transfer
                LogManager.FENRETOLogger.WriteExceptionToLog(ioex, LogConstants.LOG_ID_GENERAL_ERROR);
                throw;
            }
            
        }

        /// <summary>
        /// Record order written back: retained raw items, then playlist renames and retained
        /// changes, then retained deletes.
        /// </summary>
        public void WriteRetainedChangesToDevice(Stream changesStream)
        {
            using (var metadataWriter = new JavaBinaryWriter(changesStream))
            {
                foreach (var newItemObject in _retainedNewItems)
                {
                    //Write new item to new-data.changes
                    metadataWriter.Write(newItemObject.Value);
                }

                foreach (var playlist in _deviceChangedPlaylists.Values)
                {
                    {
                        // Change name
                        if (!string.IsNullOrEmpty(playlist.NewName))
                        {
                            // Each record uses the tag and length byte that ReadChanges expects; 8
                            // marks an Int64 payload.
                            metadataWriter.Write((byte)200); // jPID
                            metadataWriter.Write((byte)8); // Extra long
                            metadataWriter.WriteInt64(playlist.Id);
                            metadataWriter.Write((byte)209); // jPON
                            // Names go through the writer's own string Write rather than a tag,
                            // length and UTF-8 record, so their framing depends on
                            // JavaBinaryWriter.
                            metadataWriter.Write(playlist.OriginalName);
                            metadataWriter.Write((byte)205); // jPNN
                            metadataWriter.Write(playlist.NewName);
                        }

                        // Apply/Set change "flags"
                        foreach (var change in playlist.Changes)
                        {
                            // Don't write non tracking change entries since patch was not applied
                            if (change.Retain)
                            {
                                // The playlist id is written again before every change so each
                                // change record stands alone and parses into the correct playlist.
                                metadataWriter.Write((byte)200); // jPID
                                metadataWriter.Write((byte)8); // Extra long
                                metadataWriter.WriteInt64(playlist.Id);

                                // Index and applied flag must come before the add or delete tag,
                                // because the reader applies and resets them when it meets that
                                // tag.
                                metadataWriter.Write((byte)210); // jCHG
                                metadataWriter.Write((byte)4); // Integer
                                metadataWriter.WriteInt32(change.Index);

                                metadataWriter.Write((byte)212); // jCHS
                                metadataWriter.Write((byte)1); // Byte
                                metadataWriter.WriteBoolean(change.Applied);

                                switch(change.ChangeAdd)
                                {
                                    case true: metadataWriter.Write((byte)207); break; // jADT
                                    case false: metadataWriter.Write((byte)208); break; // jDLT
                                }
                                metadataWriter.Write((byte)8); // Extra long
                                metadataWriter.WriteInt64(change.TrackId);
                            }
                        }
                    }
                }

                // Write retained corresponding playlist delete entries
                foreach (var playlist in _deviceDeletedPlaylists)
                {
                    // Only write delete change if set - do not write every deleted playlist
                    if (playlist.Value.RetainDeleteChange)
                    {
                        metadataWriter.Write((byte)206); // playlist delete
                        metadataWriter.Write((byte)8); // Extra long
                        metadataWriter.WriteInt64(playlist.Key);
                    }
                }
            }

            // Reset after writing; the changed and deleted playlist dictionaries are not cleared
            // here.
            _retainedNewItems = new Dictionary<long, byte[]>();
        }
        #endregion
        #region Private Methods

        ///<summary>
        /// adds a new entry if there isn't one. if there is one it replaces it.
        ///</summary>
        private void CreateOrReplaceEntry<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            // Replaces an existing value rather than throwing on a duplicate key the way Add does.
            if (dict.ContainsKey(key))
            {
                dict[key] = value;
            }
            else
            {
                dict.Add(key, value);
            }
        }

        private DevicePlaylistInfo GetNewOrExistingEntry(IDictionary<long, DevicePlaylistInfo> dictionary, long id)
        {
            if (!dictionary.ContainsKey(id))
            {
                var currentOrigInfo = new DevicePlaylistInfo() { Id=id };
                dictionary.Add(id, currentOrigInfo);
            }

            return dictionary[id];
        }

        /// <summary>
        /// Despite the name, an existing track is returned unchanged, not replaced, so its recorded
        /// counts are kept.
        /// </summary>
        private DeviceTrackInfo CreateOrReplaceTrack(IDictionary<long, DeviceTrackInfo> dictionary, long id)
        {
            DeviceTrackInfo currentOrigTrack;
            if (!dictionary.ContainsKey(id))
            {
                currentOrigTrack = new DeviceTrackInfo { Id=id };
                dictionary.Add(id, currentOrigTrack);
            }
            else
            {

                currentOrigTrack = dictionary[id];
            }

            return currentOrigTrack;
        }

        private long? FindMatchingPlaylistByName(string playlistName)
        {
            long? playlistId = null;

            foreach (var playlistEntry in _deviceChangedPlaylists)
            {
                string currentPlaylistName = playlistEntry.Value.NewName;
                // Matching ignores case using the invariant culture; entries with no new name are
                // never matched.
                if ((!string.IsNullOrEmpty(currentPlaylistName)) && (currentPlaylistName.Equals(playlistName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    playlistId = playlistEntry.Key;
                    break;
                }
            }

            return playlistId;
        }
        #endregion
    }
}
