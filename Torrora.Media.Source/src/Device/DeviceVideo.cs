/*
 * Represents a video stored on the device and adds video fields to the shared device media item.
 * One factory builds it from the device's JSON metadata, marked verified, with times converted to
 * local time. The other builds it from a desktop video being placed on the device. That one is
 * marked unverified, takes its values from the desktop item and keeps that item as
 * OriginalDesktopItem.
 */
using System;
using System.Text.RegularExpressions;
using Torrora.Common.Filesystem;
using CalneVio.Common.Extensions;
using CalneVio.Services.Device.HttpControlChannel;
using Torrora.Media.Format.JSON;
using Torrora.Media.Source.Videos;
using Torrora.Media.Videos;

namespace Torrora.Media.Source.Device
{
    public class DeviceVideo : DeviceMediaItem, IVideo
    {
        /// <summary>
        /// Items built with this constructor are marked verified.
        /// </summary>
        public DeviceVideo(IMediaRef id, IFilePath filePath, IMediaItemProvider owner)
            : this(id, filePath, owner, true)
        { }

        public DeviceVideo(IMediaRef id, IFilePath filePath, IMediaItemProvider owner, bool isVerified)
            : base(id, filePath, owner, isVerified)
        { }

        public int AudioSampleBitrate { get; protected set; }
        public int AudioBitrate { get; protected set; }
        public int Duration { get; protected set; }

        public static DeviceVideo BuildDeviceVideoFromJson(JsonVideo jsonVideo, IMediaItemProvider album,
            IFolderPath videoPath,
           MetadataSource source)
        {
            // The file name is joined to the video's folder and drive-qualified according to the
            // metadata source.
            var itemUri = videoPath.CombineFileDriveQualified(jsonVideo.FileName, source.Convert(), true);
            return
                new DeviceVideo(GetDeviceItemId(itemUri, source != MetadataSource.InternalStorage), itemUri, album)
                    {
                        DateTaken = GetDateTakenString(jsonVideo).ToLocalTime(),
                        DateCreated = jsonVideo.CreationDate.FromUnixTime().ToLocalTime(),
                        LastModified = jsonVideo.LastModified.FromUnixTime().ToLocalTime(),
                        Width = jsonVideo.Width,
                        Height = jsonVideo.Height,
                        FileSize = jsonVideo.FileSize,
                        Duration = jsonVideo.Duration,
                        AudioBitrate = jsonVideo.AudioBitrate,
                        AudioSampleBitrate = jsonVideo.AudioSampleRate,
                        MetaDataSource = source,
                        DeviceId = jsonVideo.Id
                    };
        }

        public static DeviceVideo BuildDeviceVideoFromDesktopMediaItem(DesktopVideo desktopVideo,
            IFullPath destinationPath, IMediaItemProvider album, System.DateTime timeCreated)
        {
            var filePath = (IFilePath)destinationPath;
            // A destination outside the primary path is treated as the SD card when the id is
            // built.
            var isSdCardPresent = !filePath.IsPrimaryPath();
            return
                new DeviceVideo(GetDeviceItemId(filePath, isSdCardPresent), (IFilePath)destinationPath, album, false)
                    {
                        DateTaken = desktopVideo.DateTaken,
                        DateCreated = timeCreated,
                        LastModified = desktopVideo.LastModified,
                        Width = desktopVideo.Width,
                        Height = desktopVideo.Height,
                        FileSize = desktopVideo.FileSize,
                        Duration = desktopVideo.Duration,
                        AudioBitrate = desktopVideo.AudioBitrate,
                        AudioSampleBitrate = desktopVideo.AudioSampleBitrate,
                        OriginalDesktopItem = desktopVideo
                    };
        }

        /// <summary>
        /// Returns a DateTime despite its name. For example, "yyyy-MM-ddTHH:mm:ss" becomes
        /// "yyyy-MM-dd HH:mm:ss", then "yyyy/MM/dd HH:mm:ss", before being parsed with the current
        /// culture.
        /// </summary>
        private static System.DateTime GetDateTakenString(JsonVideo jsonVideo)
        {
            string dateString = null;
            if (!string.IsNullOrEmpty(jsonVideo.DateTaken))
            {
                dateString = jsonVideo.DateTaken.Replace("T", " ");
            }

            System.DateTime dateTaken;
            var regex = new Regex("-");
            // The count of 2 replaces only the first two hyphens, so the date separators change
            // and any later hyphen is left as it is.
            if (string.IsNullOrEmpty(dateString) || !System.DateTime.TryParse(regex.Replace(dateString, "/", 2), out dateTaken))
            {
                // Used for a null, empty or unparseable date; the caller converts the result to
                // local time.
                dateTaken = jsonVideo.LastModified.FromUnixTime();
            }
            return dateTaken;
        }
    }
}
