/*
 * Represents a media file on a device, identified by a media reference and a path. Equality and
 * hashing use only the id, so two instances with the same id are equal even if their other
 * properties differ. A match signature built from the upper-cased name, the rounded last-modified
 * time and the file size lets items be compared by these properties rather than by id. Subclasses
 * fill in size, dates and dimensions through protected setters.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using CalneVio.Common.Extensions;
using CalneVio.Services.Device.HttpControlChannel;

namespace Torrora.Media.Source.Device
{
    public class DeviceMediaItem : IDeviceMediaItem
    {
        protected readonly IMediaRef _id;
        protected readonly IFilePath _filePath;
        /// <summary>
        /// Null until MatchSignature is first read.
        /// </summary>
        private IMatchSignature _matchSignature;

        public DeviceMediaItem(IMediaRef id, IFilePath filePath, IMediaItemProvider owner, bool isVerified)
        {
            _id = id;
            _filePath = filePath;
            Location = new FileLocation(_filePath);
            Owner = owner;
            IsVerified = isVerified;
        }

        public long DeviceId { get; set; }
        public bool IsVerified { get; private set; }
        public IMediaItem OriginalDesktopItem { get; set; }
        public MetadataSource MetaDataSource { get; set; }
        public IMediaItemProvider Owner { get; set; }
        
        public void LoadMetaData() { }

        public int Width { get; protected set; }
        public int Height { get; protected set; }

        #region IMediaItem Members
        public DateTime LastModified { get; protected set; }
        public DateTime DateCreated { get; protected set; }
        public virtual DateTime DateTaken { get; protected set; }
        public long FileSize { get; protected set; }
        public IMediaRef Id { get { return _id; } }
        public IFilePath FilePath { get { return _filePath; } }
        public ILocation Location { get; private set; }
        /// <summary>
        /// The name has no extension, so the signature also ignores the extension.
        /// </summary>
        public string Name { get { return _filePath.FileNameWithoutExtension; } }
        #endregion

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        public override bool Equals(object other)
        {
            // A subclass instance can equal a base instance with the same id, because the check
            // only tests for DeviceMediaItem.
            return (other is DeviceMediaItem && _id.Equals((other as DeviceMediaItem)._id));
        }

        #region IMatchableMediaItem
        public IMatchSignature MatchSignature
        {
            // Built on first read and then kept, so later changes to LastModified or FileSize do
            // not change the signature.
            get { return _matchSignature ?? (_matchSignature = GenerateMatchSignature()); }
        }

        private IMatchSignature GenerateMatchSignature()
        {
            // For example, a 2048-byte file holiday.jpg gives "HOLIDAY__" followed by the rounded
            // UTC ticks, then "__2048".
            var signature = string.Format("{0}__{1}__{2}", Name.ToUpperInvariant(), LastModified.UtcRoundedToNearestSecond().Ticks, FileSize);
            return new VisualMediaSignature(signature);
        }
        #endregion

        protected static IntegerFsdsFileItemId GetDeviceItemId(IFilePath filePath, bool isDestinationDriveInternal)
        {
            // Id generation is handed to DeviceItemHelper, which is also told whether the
            // destination drive is internal.
            long retVal = DeviceItemHelper.GenerateDeviceItemId(filePath, isDestinationDriveInternal);

            return new IntegerFsdsFileItemId(retVal);
        }
    }
}
