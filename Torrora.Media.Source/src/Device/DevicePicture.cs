/*
 * Device-side picture with two factories: one builds it from a JSON picture entry read from the
 * device, the other from a desktop picture being copied to the device. Both derive the Id through
 * DeviceMediaItem.GetDeviceItemId from the file path and an internal-drive flag. The JSON path
 * takes the capture date from the entry's date text, falls back to its modification time, and
 * converts device Unix times to local time.
 */
using System;
using System.Text.RegularExpressions;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using CalneVio.Common.Extensions;
using CalneVio.Services.Device.HttpControlChannel;
using Torrora.Media.Format.JSON;
using Torrora.Media.GlobalState;
using Torrora.Media.Pictures;
using Torrora.Media.Source.Pictures;
using MetadataSource = CalneVio.Services.Device.HttpControlChannel.MetadataSource;

namespace Torrora.Media.Source.Device
{
    public class DevicePicture : DeviceMediaItem, IPicture
    {
        /// <summary>
        /// Creates a new <see cref="DevicePicture" /> with a default <see cref="UniformResourceId" />.
        /// </summary>
        /// <exception cref="ArgumentNullException">If the <see cref="IFilePath" /> is null.</exception>
        public DevicePicture(IMediaRef id, IFilePath filePath, IMediaItemProvider owner)
            : this(id, filePath, owner, true)
        {
        }

        /// <summary>
        /// Creates a new <see cref="DevicePicture" /> with a default <see cref="UniformResourceId" />.
        /// </summary>
        /// <exception cref="ArgumentNullException">If the <see cref="IFilePath" /> is null.</exception>
        public DevicePicture(IMediaRef id, IFilePath filePath, IMediaItemProvider owner, bool isVerified)
            : base(id, filePath, owner, isVerified)
        {
        }

        /// <summary>
        /// Set only by the JSON factory.
        /// </summary>
        public int Orientation { get; set; }

        public static DevicePicture BuildDevicePictureFromJson(JsonPicture jsonPicture, IMediaItemProvider owner, IFolderPath picturePath, MetadataSource source)
        {
            // The picture file sits directly under picturePath, matched case-sensitively, with a
            // drive hint converted from the source.
            IFilePath filePath = picturePath.CombineFileDriveQualified(
                jsonPicture.FileName,
                source.Convert(),
                fIlePathsAreCaseSensitive: true);

            // Replace with a count of 2 turns only the first two colons into slashes. A value like
            // 2015:06:14 10:20:30 becomes 2015/06/14 10:20:30, which TryParse can read, while the
            // colons in the time stay.
            var regexForDate = new Regex(":");

            DateTime dateTaken;
            // An empty or unparsable date falls back to the last-modified Unix time in local time.
            // TryParse reads the text using the current culture.
            if (String.IsNullOrEmpty(jsonPicture.DateTaken)
                || !DateTime.TryParse(regexForDate.Replace(jsonPicture.DateTaken, "/", 2), out dateTaken))
            {
                DateTime time = DateTimeExtensions.FromUnixTime(jsonPicture.LastModified);
                dateTaken = time.ToLocalTime();
            }

            // The internal-drive flag is true only for DeviceAllScan. Creation and modification
            // times are converted from Unix time to local time.
            var devicePicture = new DevicePicture(
                DeviceMediaItem.GetDeviceItemId(filePath, source == MetadataSource.DeviceAllScan),
                filePath,
                owner)
                                {
                                    DateTaken = dateTaken,
                                    DateCreated = DateTimeExtensions.FromUnixTime(jsonPicture.CreationDate).ToLocalTime(),
                                    LastModified = DateTimeExtensions.FromUnixTime(jsonPicture.LastModified).ToLocalTime(),
                                    Width = jsonPicture.Width,
                                    Height = jsonPicture.Height,
                                    FileSize = jsonPicture.FileSize,
                                    MetaDataSource = source,
                                    DeviceId = jsonPicture.Id,
                                    Orientation = jsonPicture.Orientation
                                };
            return devicePicture;
        }

        public static DevicePicture BuildDevicePictureFromDesktopMediaItem(DesktopPicture desktopPicture, IFullPath destinationPath, IMediaItemProvider owner, DateTime timeCreated)
        {
            // The destination must be a file path, since the direct cast throws
            // InvalidCastException otherwise. A non-primary path counts as the internal drive.
            var filePath = (IFilePath) destinationPath;
            bool isDestinationDriveInternal = !filePath.IsPrimaryPath();
            // The copy starts unverified, takes its creation time from the caller and keeps the
            // desktop picture as its source.
            return new DevicePicture(
                DeviceMediaItem.GetDeviceItemId(filePath, isDestinationDriveInternal),
                filePath,
                owner,
                /*isVerified*/ false)
            {
                DateTaken = desktopPicture.DateTaken,
                DateCreated = timeCreated,
                LastModified = desktopPicture.LastModified,
                Width = desktopPicture.Width,
                Height = desktopPicture.Height,
                FileSize = desktopPicture.FileSize,
                OriginalDesktopItem = desktopPicture
            };
        }
    }
}
