using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Source
{
    // Used for non-media things that for whatever reason we need to appear in the sync'able list and
    // we want to include without having to establish a whole media type for these things
    public class DesktopShellMediaItem : IDesktopShellMediaItem
    {
        /// <summary>
        /// Every shell item gets id 0, so ids do not tell these items apart.
        /// </summary>
        public DesktopShellMediaItem(IFilePath file)
        {
            Id = new IntegerDesktopShellId(0);
            Location = new FileLocation(file);
            FilePath = file;

            Name = file.FileName;
        }

        public IMediaRef Id { get; private set; }

        #region IMediaItem Members
        public ILocation Location { get; private set; }
        
        public string Name { get; private set; }

        /// <summary>
        /// Never assigned, so it stays DateTime.MinValue.
        /// </summary>
        public DateTime LastModified { get; private set; }

        public IFilePath FilePath { get; private set; }

        public long FileSize
        {
            get
            {
                long fileSize;
                // File info is refreshed on every read of the property.
                FilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.Refresh, out fileSize);
                return fileSize;
            }
        }

        #endregion
    }
}
