using System;
using System.Diagnostics.CodeAnalysis;

using Torrora.Common.Filesystem;
using CalneVio.Common.Extensions;
using CalneVio.Services.Device.HttpControlChannel;
using Torrora.Media.Docs;
using Torrora.Media.Format.JSON;
using Torrora.Media.Source.Docs;

namespace Torrora.Media.Source.Device
{
    /// <summary>
    /// Represents a Document on a GallaVia Device.
    /// </summary>
    public class DeviceDocument : DeviceMediaItem, IDocument
    {
        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public DeviceDocument(IMediaRef id, IFilePath filePath, IMediaItemProvider owner)
            : this(id, filePath, owner, true)
        {
        }

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public DeviceDocument(IMediaRef id, IFilePath filePath,
                              IMediaItemProvider owner, bool isVerified)
            : base(id, filePath, owner, isVerified)
        {
        }

        /// <summary>
        /// Documents have no date taken, therefore this will always
        /// return DateTime.MinValue
        /// </summary>
        public override DateTime DateTaken
        {
            get { return DateTime.MinValue; }
        }

        #region Factory Methods

        /// <summary>
        /// Builds a Device Document from JSON, typically used when processing metadata
        /// </summary>
        public static DeviceDocument BuildDeviceDocumentFromJson(JsonDocument jsonDocument, IMediaItemProvider owner,
                                                                 IFolderPath documentPath, MetadataSource source)
        {
            // The memory card or device drive qualifier comes from the metadata source, so the
            // same relative path on card and device gives different file paths.
            IFilePath filePath = documentPath.CombineFileDriveQualified(jsonDocument.FileName, source.Convert(), true);
            // The id depends on the path and whether the file is on the secondary path, so card and
            // device copies never collide.
            var id = GetDeviceItemId(filePath, !filePath.IsPrimaryPath());

            DeviceDocument result = new DeviceDocument(id, filePath, owner)
                                        {
                                            DateCreated = DateTimeExtensions.FromUnixTime(jsonDocument.CreationDate).ToLocalTime(),
                                            LastModified = DateTimeExtensions.FromUnixTime(jsonDocument.LastModified).ToLocalTime(),
                                            FileSize = jsonDocument.FileSize,
                                            MetaDataSource = source,
                                            DeviceId = jsonDocument.Id
                                        };

            return result;
        }

        /// <summary>
        /// Builds a Device Document from a Desktop Document, typically used in the update library process
        /// </summary>
        public static DeviceDocument BuildDeviceDocumentFromDesktopMediaItem(DesktopDocument desktopDocument, IFullPath destinationPath,
                                                                             IMediaItemProvider owner, DateTime dateCreated)
        {
            IFilePath fixedPath = (IFilePath)destinationPath;
            // Add and update build ids the same way, from the destination path, so an updated item
            // resolves to the id of the one it replaces.
            bool isSecondPath = !fixedPath.IsPrimaryPath();
            var id = GetDeviceItemId(fixedPath, isSecondPath);

            // Built as unverified because it is derived from the desktop copy rather than read
            // from device metadata.
            DeviceDocument deviceItem = new DeviceDocument(id, fixedPath, owner, false)
                                            {
                                                DateCreated = dateCreated,
                                                LastModified = desktopDocument.LastModified,
                                                FileSize = desktopDocument.FileSize,
                                                OriginalDesktopItem = desktopDocument
                                            };

            return deviceItem;
        }
        #endregion
    }
}
