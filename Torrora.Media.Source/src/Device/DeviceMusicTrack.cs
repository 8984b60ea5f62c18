/*
 * Device-side music track with two factories. One reads a JSON track entry from the device and
 * fills in metadata, artist, album, genre and album artist. The other copies fields from a desktop
 * track being sent to the device. Both derive the Id from the file path and an internal-drive flag
 * through DeviceItemHelper. The desktop factory leaves artist, album and genre for the caller to
 * set, and marks the track unverified with a link back to its desktop source.
 */
using System;
using Torrora.Common.Filesystem;
using CalneVio.Common.Extensions;
using CalneVio.Services.Device.HttpControlChannel;
using Torrora.Media.Format.JSON;
using Torrora.Media.Music;
using MetadataSource = CalneVio.Services.Device.HttpControlChannel.MetadataSource;

namespace Torrora.Media.Source.Device
{
    public class DeviceMusicTrack : MusicTrack, IDeviceMediaItem
    {
        public DeviceMusicTrack()
        {
            // Constructed tracks start verified; the desktop factory sets this back to false.
            this.IsVerified = true;
        }

        public long DeviceId { get; set; }

        public bool IsVerified { get; set; }

        public IMediaItem OriginalDesktopItem { get; set; }

        public MetadataSource MetaDataSource { get; set; }

        public static DeviceMusicTrack BuildDeviceMusicTrackFromJson(JsonTrack jsonTrack, IFolderPath rootPath, MetadataSource source)
        {
            // The file path is root, BasePath, FileName, with the drive hint converted from the
            // source and case-sensitive matching.
            IFilePath filePath = rootPath.CombineFolder(jsonTrack.BasePath).CombineFileDriveQualified(
                jsonTrack.FileName, HintHelper.Convert(source), true);

            // The internal-drive flag is true only for a DeviceAllScan source. LastModified and
            // DateAdded are converted from Unix times, with DateAdded taken from the entry's
            // creation time.
            var deviceMusicTrack = new DeviceMusicTrack()
            {
                Id = GetDeviceItemId(filePath, source == MetadataSource.DeviceAllScan),
                Name = jsonTrack.Title,
                DiscNumber = jsonTrack.DiscNumber,
                TrackNumber = jsonTrack.TrackNumber,
                LengthInSecs = jsonTrack.LengthInSeconds,
                FilePath = filePath,
                EstimatedSizeInBytes = jsonTrack.FileSize,
                IsVerified = true,
                MetaDataSource = source,
                LastModified = DateTimeExtensions.FromUnixTime(jsonTrack.LastModified),
                DeviceId = jsonTrack.Id,
                DateAdded = DateTimeExtensions.FromUnixTime(jsonTrack.CreationDate),
            };

            // Each related item is created only when its name is non-empty, so a blank artist,
            // album, genre or album artist name leaves that property unset. Each id is built from
            // the name string.
            if (!String.IsNullOrEmpty(jsonTrack.ArtistName))
            {
                deviceMusicTrack.Artist = new DeviceMusicArtist(
                    jsonTrack.ArtistName, new IntegerArtistId(jsonTrack.ArtistName))
                                          {
                                              MetaDataSource = source,
                                          };
            }
            if (!String.IsNullOrEmpty(jsonTrack.AlbumName))
            {
                deviceMusicTrack.Album = new DeviceMusicAlbum(
                    jsonTrack.AlbumName,
                    null,
                    new IntegerAlbumId(jsonTrack.AlbumName))
                                         {
                                             MetaDataSource = source,
                                         };
            }
            if (!String.IsNullOrEmpty(jsonTrack.GenreName))
            {
                deviceMusicTrack.Genre = new DeviceMusicGenre(
                    jsonTrack.GenreName, new IntegerGenreId(jsonTrack.GenreName))
                                         {
                                             MetaDataSource = source,
                                         };
            }
            if (!String.IsNullOrEmpty(jsonTrack.AlbumArtistName))
            {
                deviceMusicTrack.AlbumArtist = new DeviceMusicArtist(
                    jsonTrack.AlbumArtistName, new IntegerArtistId(jsonTrack.AlbumArtistName))
                                          {
                                              MetaDataSource = source,
                                          };
            }

            return deviceMusicTrack;
        }

        public static DeviceMusicTrack BuildDeviceMusicTrackFromDestkop(IMusicTrack musicTrack, IFilePath destinationPath, DateTime addedTime)
        {
            // A destination that is not the primary path counts as the internal drive for Id
            // generation.
            var isDestinationDriveInternal = !destinationPath.IsPrimaryPath();
            var newTrack = new DeviceMusicTrack();
            newTrack.Id = GetDeviceItemId(destinationPath, isDestinationDriveInternal);
            newTrack.Name = musicTrack.Name;
            newTrack.DiscNumber = musicTrack.DiscNumber;
            newTrack.TrackNumber = musicTrack.TrackNumber;
            newTrack.LengthInSecs = musicTrack.LengthInSecs;
            newTrack.FilePath = destinationPath;
            newTrack.EstimatedSizeInBytes = musicTrack.EstimatedSizeInBytes;
            // The copy is unverified and linked to its desktop source. LastModified keeps the
            // desktop value, while DateAdded is the caller's time, which AddNewTrack keeps
            // strictly increasing.
            newTrack.IsVerified = false;
            newTrack.OriginalDesktopItem = musicTrack;
            newTrack.LastModified = musicTrack.LastModified;
            newTrack.DateAdded = addedTime;

            return newTrack;
        }

        private static IntegerTrackId GetDeviceItemId(IFilePath filePath, bool isDestinationDriveInternal)
        {
            var generatedId = DeviceItemHelper.GenerateDeviceItemId(filePath, isDestinationDriveInternal);
            return new IntegerTrackId(generatedId);
        }
    }
}
