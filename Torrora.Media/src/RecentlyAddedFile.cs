/*
 * Discrete media item for a recently added file, with binary serialization that writes the id as a
 * 64-bit integer, the last-modified time as ticks and the path as a string. Equality and hashing
 * use the id alone. The three-argument constructor stores its dateAdded ticks as LastModified.
 */
using System;
using System.Runtime.Serialization;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media
{
    [Serializable]
    public class RecentlyAddedFile : IDiscreteMediaItem, ISerializable
    {
        public RecentlyAddedFile()
        {
        }

        /// <summary>
        /// Deserialization constructor; it rebuilds the id as IntegerFsdsFileItemId whatever
        /// IMediaRef type was saved.
        /// </summary>
        internal RecentlyAddedFile(SerializationInfo info, StreamingContext context)
        {
            Id = new IntegerFsdsFileItemId(info.GetInt64("Id"));
            // Reads the ticks written by GetObjectData; DateTimeKind is not saved, so it comes
            // back Unspecified.
            LastModified = new DateTime(info.GetInt64("LastModified"));
            FilePath = new FilePath(info.GetString("FilePath"));
        }

        internal RecentlyAddedFile(IMediaRef id, IFilePath filePath, long dateAdded)
        {
            Id = id;
            FilePath = filePath;
            // dateAdded is read as ticks; for example 0 gives DateTime.MinValue.
            LastModified = new DateTime(dateAdded);
        }

        #region IDiscreteMediaItem

        public IMediaRef Id { get; set; }
        public DateTime LastModified { get; set; }
        public IFilePath FilePath { get; set; }
        public ILocation Location
        {
            // A new FileLocation is built on each read.
            get { return new FileLocation(FilePath); }
        }
        public string Name
        {
            // Needs FilePath set; the parameterless constructor leaves it null.
            get { return FilePath.FileName; }        
        }

        public long FileSize
        {
            // Size is not tracked; reading it always throws NotSupportedException.
            get { throw new NotSupportedException(); }
        }
        #endregion
        
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key names must match those read in the deserialization constructor.
            info.AddValue("Id", Id.AsInt64);
            info.AddValue("LastModified", LastModified.Ticks);
            info.AddValue("FilePath", FilePath.OriginalPath);
        }

        public override bool Equals(object other)
        {
            // Two instances are equal when their ids are equal, whatever their paths or times.
            return (other is RecentlyAddedFile) && Id.Equals(((RecentlyAddedFile)other).Id);
        }
        
        public override int GetHashCode()
        {
            // Matches Equals, which also uses only Id.
            return Id.GetHashCode();
        }
    }
}
