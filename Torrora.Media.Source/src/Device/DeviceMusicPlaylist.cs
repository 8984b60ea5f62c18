/*
 * Device-side playlists come from two factories. BuildFromDestkop makes one from a desktop
 * playlist being copied to the device, and BuildDeviceMusicPlaylistFromJson makes one from a JSON
 * entry read from the device. DeviceAllMusicPlaylist is the all-media list, and its contents come
 * from a supplied function. Both factories derive the Id from the file path and an internal-drive
 * flag through DeviceItemHelper.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using CalneVio.Common.Extensions;
using CalneVio.Common.Resources;
using CalneVio.Services.Device.HttpControlChannel;
using Torrora.Media.Format.JSON;
using Torrora.Media.Music;
using MetadataSource = CalneVio.Services.Device.HttpControlChannel.MetadataSource;

namespace Torrora.Media.Source.Device
{
    public class DeviceMusicPlaylist : MusicPlaylist, IDeviceMediaItem
    {
        public DeviceMusicPlaylist(IntegerPlaylistId id, string name, FileLocation fileLocation)
            : base(id, name, false)
        {
            // Direct construction marks the playlist verified; BuildFromDestkop sets this back to
            // false.
            this.IsVerified = true;
            this._fileLocation = fileLocation;
        }

        public long DeviceId { get; set; }

        public bool IsVerified { get; set; }

        public IMediaItem OriginalDesktopItem { get; set; }

        public MetadataSource MetaDataSource { get; set; }

        internal static DeviceMusicPlaylist BuildFromDestkop(MusicPlaylist desktopPlaylist, IFilePath filePath)
        {
            // A destination that is not the primary path counts as the internal drive, and that
            // flag is passed into Id generation.
            var isDestinationDriveInternal = !filePath.IsPrimaryPath();
            var newPlaylist = new DeviceMusicPlaylist(
                GetDeviceItemId(filePath, isDestinationDriveInternal),
                desktopPlaylist.Name,
                new FileLocation(filePath))
                {
                    IsVerified = false,
                    OriginalDesktopItem = desktopPlaylist,
                };
            return newPlaylist;
        }

        internal static DeviceMusicPlaylist BuildDeviceMusicPlaylistFromJson(JsonPlaylist playlist, IFolderPath rootPath, MetadataSource source)
        {
            // The path is root, then BasePath, then FileName, matched case-sensitively, with a
            // drive hint converted from the metadata source.
            IFilePath filePath = rootPath.CombineFolder(playlist.BasePath).CombineFileDriveQualified(
                playlist.FileName,
                source.Convert(),
                fIlePathsAreCaseSensitive: true);

            // From JSON, the internal-drive flag is true only for a DeviceAllScan source. DeviceId
            // and LastModified come from the device entry, with LastModified converted from Unix
            // time.
            var devicePlaylist = new DeviceMusicPlaylist(
                GetDeviceItemId(filePath, source == MetadataSource.DeviceAllScan),
                playlist.PlaylistName,
                new FileLocation(filePath)
            )
                                     {
                                         MetaDataSource = source,
                                         DeviceId = playlist.PlaylistId,
                                         LastModified = DateTimeExtensions.FromUnixTime(playlist.LastModified),
                                     };
            return devicePlaylist;
        }

        private static IntegerPlaylistId GetDeviceItemId(IFilePath filePath, bool isDestinationDriveInternal)
        {
            var generatedId = DeviceItemHelper.GenerateDeviceItemId(filePath, isDestinationDriveInternal);
            return new IntegerPlaylistId(generatedId);
        }
    }

    public class DeviceAllMusicPlaylist : DeviceMusicPlaylist
    {
        private readonly Func<System.Collections.Generic.IList<IMusicTrack>> _getAllTracksFunction;
                
        /// <summary>
        /// The all-media list has the fixed Id -1, a localized name and no file location.
        /// </summary>
        public DeviceAllMusicPlaylist(Func<System.Collections.Generic.IList<IMusicTrack>> getAllTracksFunction)
            : base(new IntegerPlaylistId(-1L), Language.___AllMusic, null)
        {
            this.IsAllMediaList = true;

            this._getAllTracksFunction = getAllTracksFunction;
        }

        /// <summary>
        /// Tracks and Items both call the function on every read, so the list always shows its
        /// current result and stores no tracks of its own.
        /// </summary>
        public override System.Collections.Generic.IList<IMusicTrack> Tracks
        {
            get
            {
                return _getAllTracksFunction();
            }
        }

        public override System.Collections.Generic.IEnumerable<IMusicTrack> Items
        {
            get
            {
                return _getAllTracksFunction();
            }
        }
    }
}
